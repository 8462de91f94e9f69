using System.Text.RegularExpressions;

namespace QuariNor
{
    public partial class Ribbon
    {
        /// <summary>
        /// The salutation written last, so a response can go below it.
        /// </summary>
        private string writtenSalutation;

        /// <summary>
        /// Writes into the current draft's HTML body above the quoted text. A salutation
        /// (isSmartResponse false) sets hasChanged; a response written after it goes below it.
        /// </summary>
        private void writeSmartResponseToBody(string html, bool isSmartResponse)
        {
            using (var mailItemResource = mailItem())
            {
                if (mailItemResource.resource == null)
                {
                    return;
                }

                string body = mailItemResource.resource.HTMLBody ?? "";
                int position = bodyStart(body);
                if (isSmartResponse && hasChanged && writtenSalutation != null)
                {
                    int salutationPosition = body.IndexOf(writtenSalutation, position);
                    if (salutationPosition >= 0)
                    {
                        position = salutationPosition + writtenSalutation.Length;
                    }
                }

                mailItemResource.resource.HTMLBody = body.Insert(position, html);
                if (!isSmartResponse)
                {
                    hasChanged = true;
                    writtenSalutation = html;
                }
            }
        }

        /// <summary>
        /// The position just after the body tag, or 0 when there is none.
        /// </summary>
        internal static int bodyStart(string html)
        {
            Match body = Regex.Match(html, "<body[^>]*>", RegexOptions.IgnoreCase);
            return body.Success ? body.Index + body.Length : 0;
        }
    }
}
