namespace QuariNor
{
    /// <summary>
    /// A proposal's id and label as listed in the topic tree.
    /// </summary>
    public class TopicTreeNodeSmartResponse
    {
        public string id { get; set; }
        public string label { get; set; } = "";
    }
}
