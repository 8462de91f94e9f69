namespace QuariNor
{
    /// <summary>
    /// Asks for an API key for one category model.
    /// </summary>
    public class ConnectRequest
    {
        public string categoryModelId { get; set; }
    }
}
