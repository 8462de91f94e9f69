namespace QuariNor
{
    /// <summary>
    /// One topic of the tree with its proposals, subtopics and fields.
    /// </summary>
    public class TopicTreeNode
    {
        public string id { get; set; }
        public string label { get; set; } = "";
        public TopicTreeNodeSmartResponse[] smartResponses { get; set; } = new TopicTreeNodeSmartResponse[0];
        public TopicTreeNode[] children { get; set; } = new TopicTreeNode[0];
        public AvailableField[] availableFields { get; set; } = new AvailableField[0];
    }
}
