namespace QuariNor
{
    /// <summary>
    /// A file the service sends with a proposal, its content Base64-encoded.
    /// </summary>
    public class Attachment
    {
        public string filename { get; set; }
        public string base64String { get; set; }
    }
}
