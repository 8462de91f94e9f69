namespace QuariNor
{
    /// <summary>
    /// Runs one of the service's user actions for a message.
    /// </summary>
    public class UserActionCommand
    {
        public string actionId { get; set; }
        public EmailMessage message { get; set; }
    }
}
