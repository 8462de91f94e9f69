using System.Net;
using System.Text.RegularExpressions;

namespace QuariNor
{
    /// <summary>
    /// One named value sent with a message or returned by the service; metadataType is "String"
    /// unless it carries binary content.
    /// </summary>
    public class MetadataField
    {
        public string metadataType { get; set; } = "String";
        public string metadataFieldId { get; set; }
        public string metadataValue { get; set; }

        public MetadataField()
        {
        }

        public MetadataField(string metadataFieldId, string metadataValue)
        {
            this.metadataFieldId = metadataFieldId;
            this.metadataValue = metadataValue;
        }

        /// <summary>
        /// The value for display: markup removed, entities decoded, whitespace trimmed.
        /// </summary>
        public string normalizedValue()
        {
            return WebUtility.HtmlDecode(Regex.Replace(metadataValue ?? "", "<.*?>", "")).Trim();
        }
    }
}
