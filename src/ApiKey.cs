namespace QuariNor
{
    /// <summary>
    /// The API key for one category model; its JSON name is the service's.
    /// </summary>
    public class ApiKey
    {
        public string access_token { get; set; }
    }
}
