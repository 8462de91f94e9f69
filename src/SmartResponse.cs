using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace QuariNor
{
    /// <summary>
    /// Holds one canned reply whose text, smartResponse, may contain {name} placeholders.
    /// enrichSmartResponseText fills them from metadata fields by id, and hasUnresolvedVariables
    /// and unresolvedVariables report which braces remain, so enrichment comes before the check.
    /// The status strings start with the salutation active and attachment forwarding inactive.
    /// </summary>
    public class SmartResponse
    {
        public string smartResponse { get; set; }
        public string smartResponseText { get; set; }
        public string id { get; set; }
        public string label { get; set; }
        public string subject { get; set; }
        public string receivingAddress { get; set; }
        public string ccRecipient { get; set; }
        public string bccRecipient { get; set; }
        public string topicLabel { get; set; }
        public string salutation { get; set; }
        public string note { get; set; }
        public bool hasAttachments { get; set; }
        public Attachment[] attachments { get; set; }
        public string forwardReceivedAttachmentsStatus { get; set; } = "inactive";
        public string salutationStatus { get; set; } = "active";

        public bool hasUnresolvedVariables()
        {
            const string rgx = @"\{.*?\}";
            // Any brace pair counts, including "{}" or braces in ordinary text that were never
            // meant as variables.
            return Regex.IsMatch(smartResponse, rgx);
        }

        public void enrichSmartResponseText(List<MetadataField> metadataFields)
        {
            smartResponse = enrichSmartResponseText(smartResponse, metadataFields);
        }

        public static string enrichSmartResponseText(string smartResponseText, List<MetadataField> metadataFields)
        {
            // The fields are applied in list order, each replace working on the previous output:
            // with the text "Hi {n}" and a field n → "X", the result is "Hi X". A value that
            // itself contains "{m}" can be filled by a later field m.
            string newSmartResponseText = metadataFields.Aggregate(smartResponseText, (smartResponse, metadataField) =>
            {
                // Regex.Escape makes ids with characters such as "." or "+" match literally, and a
                // null id becomes "" so it only replaces a literal "{}".
                string rgx = @"\{" + Regex.Escape(metadataField.metadataFieldId ?? "") + @"\}";
                return Regex.Replace(smartResponse, rgx, metadataField.metadataValue);
            });
            return newSmartResponseText;
        }

        public List<String> unresolvedVariables()
        {
            return unresolvedVariables(smartResponse);
        }

        public static List<String> unresolvedVariables(string smartResponse)
        {
            // The lazy group stops at the nearest "}", so "{a} and {b}" yields "a" and "b".
            // Duplicates are kept, and a text with no braces gives an empty list.
            const string rgx = @"\{(.*?)\}";
            var unresolvedVariables = new List<string>();
            foreach (Match match in Regex.Matches(smartResponse, rgx))
            {
                if (match.Groups.Count >= 2)
                {
                    foreach (Capture capture in match.Groups[1].Captures)
                    {
                        unresolvedVariables.Add(capture.Value);
                    }
                }
            }

            return unresolvedVariables;
        }

        public override string ToString()
        {
            return label;
        }

        public bool salutationIsActive()
        {
            // The comparison is exact and case-sensitive, so any other value, "Active" included,
            // counts as inactive.
            if (salutationStatus.Equals("active"))
            {
                return true;
            }

            return false;
        }
    }
}
