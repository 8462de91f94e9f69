namespace QuariNor
{
    /// <summary>
    /// The token a login returns; sent as the Access-Token header.
    /// </summary>
    public class AccessToken
    {
        public string value { get; set; }
    }
}
