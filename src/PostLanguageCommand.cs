namespace QuariNor
{
    /// <summary>
    /// Asks for a message's proposals in another language.
    /// </summary>
    public class PostLanguageCommand
    {
        public EmailMessage message { get; set; }
        public string language { get; set; }
    }
}
