namespace QuariNor
{
    /// <summary>
    /// Asks for one proposal of a topic, with its attachments, in a language.
    /// </summary>
    public class FetchSmartResponseProposalCommand
    {
        public string topicTreeId { get; set; }
        public string smartResponseId { get; set; }
        public string receivingAddress { get; set; }
        public string language { get; set; }

        public FetchSmartResponseProposalCommand(string topicTreeId, string smartResponseId, string receivingAddress, string language)
        {
            this.topicTreeId = topicTreeId;
            this.smartResponseId = smartResponseId;
            this.receivingAddress = receivingAddress;
            this.language = language;
        }
    }
}
