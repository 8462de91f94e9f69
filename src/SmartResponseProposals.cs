using System.Collections.Generic;
using System.Linq;

namespace QuariNor
{
    /// <summary>
    /// The service's answer for one message: classification, proposals, fields and actions. A new
    /// one is empty, so the ribbon can read it before any request.
    /// </summary>
    public class SmartResponseProposals
    {
        public const string SALUTATION_TOPIC = "Anrede";

        public string messageId { get; set; }
        public string language { get; set; }
        public Classification classification { get; set; } = new Classification();
        public List<string> topics { get; set; } = new List<string>();
        public List<SmartResponse> smartResponseProposals { get; set; } = new List<SmartResponse>();
        public List<MetadataField> metadata { get; set; } = new List<MetadataField>();
        public List<AvailableField> availableFields { get; set; } = new List<AvailableField>();
        public List<AvailableUserAction> availableUserActions { get; set; } = new List<AvailableUserAction>();
        public AvailableSmartResponses availableSmartResponses { get; set; } = new AvailableSmartResponses();
        public ClientSettings clientSettings { get; set; } = new ClientSettings();
        public string updateSmartResponses { get; set; }

        /// <summary>
        /// Every proposal except the salutation.
        /// </summary>
        public List<SmartResponse> classificationSmartResponses()
        {
            return smartResponseProposals.Where(proposal => !SALUTATION_TOPIC.Equals(proposal.topicLabel)).ToList();
        }

        /// <summary>
        /// The proposal whose topic is the salutation, or null.
        /// </summary>
        public SmartResponse salutation()
        {
            return smartResponseProposals.FirstOrDefault(proposal => SALUTATION_TOPIC.Equals(proposal.topicLabel));
        }

        /// <summary>
        /// The fields the pane shows; inactive ones are left out.
        /// </summary>
        public List<AvailableField> activeFields()
        {
            return availableFields.Where(field => !AvailableField.INACTIVE.Equals(field.displayInClientStatus)).ToList();
        }
    }
}
