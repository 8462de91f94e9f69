/*
 * Turns an Outlook MailItem into a flat EmailMessage of strings: the id, subject, sender, To
 * recipients, HTML body, received time in UTC and each attachment as a Base64 metadata field.
 * fromMailItem drives the work, reading MAPI properties through PropertyAccessor with the helpers
 * below and releasing attachment COM objects through DisposableCom. Any exception while building
 * is logged and yields null, so callers must check the result. The metadata list passed in is
 * filled with the attachments and then becomes the message's own list.
 */
using log4net;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Exception = System.Exception;

namespace QuariNor
{
    public class EmailMessage
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string messageId { get; set; }
        public string inReplyToMimeId { get; set; }
        public string subject { get; set; } = "";
        public string sender { get; set; }
        public string[] recipients { get; set; } = new string[] { };
        public string message { get; set; } = "";
        /// <summary>
        /// The default uses DateTime.ToString() in the current culture, not the round-trip "o"
        /// format that fromMailItem writes, so the two kinds of value can differ in shape.
        /// </summary>
        public string send { get; set; } = DateTime.UtcNow.ToString();
        public bool sendAttachments { get; set; }
        public List<MetadataField> metadataFields { get; set; } = new List<MetadataField>();

        public override string ToString()
        {
            // Only the first 15 characters of the body are included, and Math.Min keeps Substring
            // in range for shorter bodies: a 4-character body gives all 4.
            return "messageId: " + messageId +
                   ", inReplyToMimeId: " + inReplyToMimeId + ", \nsubject: " + subject + ", \nsender: " + sender +
                   ", \nsend: " + send + ", \nmessage: " + message.Substring(0, Math.Min(message.Length, 15));
        }

        public bool messageIsComplete()
        {
            // The other fields start with non-null defaults, so these two are the only ones
            // checked; a message made by fromSender stays incomplete until messageId is set.
            return sender != null && messageId != null;
        }

        public static EmailMessage fromSender(string sender)
        {
            return new EmailMessage { sender = sender };
        }

        public static string mimeId(MailItem mailItem)
        {
            var mimeIdPropUrl = "http://schemas.microsoft.com/mapi/proptag/0x1035001F";
            // The item lacks this property, GetProperty throws, and nothing here catches it, so
            // inside fromMailItem that ends the build with null.
            return mailItem.PropertyAccessor.GetProperty(mimeIdPropUrl);
        }

        public static EmailMessage fromMailItem(MailItem mailItem, List<MetadataField> metadataFields)
        {
            LOGGER.Debug("get email message...");
            try
            {
                var emailMessage = new EmailMessage();
                emailMessage.messageId = mimeId(mailItem);
                if (mailItem.Subject != null)
                {
                    emailMessage.subject = mailItem.Subject;
                }
                else
                {
                    emailMessage.subject = "";
                }

                // The sender is settled in steps: first this lookup, which gives "" on failure;
                // then Sender.Address if the lookup is empty; then "Name <address>" when a Sender
                // exists. A later property may still replace the whole string.
                var senderEmail = getSmtpAddress(mailItem);
                if (mailItem.Sender != null)
                {
                    if (senderEmail == null || senderEmail.Equals(""))
                    {
                        senderEmail = mailItem.Sender.Address;
                    }

                    emailMessage.sender = mailItem.Sender.Name + " <" + senderEmail + ">";
                }
                else
                {
                    // With no Sender the bare lookup result is kept, possibly "", which still
                    // counts as non-null for messageIsComplete.
                    emailMessage.sender = senderEmail;
                }

                var inReplyToUrl = "http://schemas.microsoft.com/mapi/proptag/0x1042001F";
                string inReplyToMessageId = getOptionalProperty(mailItem, inReplyToUrl);
                emailMessage.inReplyToMimeId = inReplyToMessageId;

                var smtpEmailUrl = "http://schemas.microsoft.com/mapi/proptag/0x0050001E";
                string smtpEmail = getOptionalProperty(mailItem, smtpEmailUrl);

                // The property value wins over the formatted "Name <address>" only when it
                // contains "@", and it is then stored bare, without the display name.
                if (smtpEmail != null && smtpEmail.Length > 0 && smtpEmail.Contains("@"))
                {
                    emailMessage.sender = smtpEmail;
                }

                // The using releases the collection wrapper after the loop, and the inner using
                // releases each attachment after it has been copied.
                using (var attachments = new DisposableCom<Attachments>(mailItem.Attachments, "attachments"))
                {
                    if (attachments.resource != null)
                    {
                        foreach (var outlookAttachment in attachments.resource)
                        {
                            using (var attachment =
                                   new DisposableCom<Microsoft.Office.Interop.Outlook.Attachment>((Microsoft.Office.Interop.Outlook.Attachment)outlookAttachment, "attachment"))
                            {
                                // SaveAsFile can only write to disk, so the bytes are read back
                                // from a temp file, and a GUID in the name keeps separate saves
                                // from sharing a path.
                                var tempFile = Path.Combine(Path.GetTempPath(),
                                    "lorlerix_" + Guid.NewGuid().ToString());
                                attachment.resource.SaveAsFile(tempFile);
                                var encodedAttachment = Convert.ToBase64String(File.ReadAllBytes(tempFile));

                                var metadataField = new MetadataField();
                                metadataField.metadataType = "Base64";
                                // The file name becomes the field id, so two attachments with the
                                // same name produce two fields with equal ids.
                                metadataField.metadataFieldId = attachment.resource.FileName;
                                metadataField.metadataValue = encodedAttachment;
                                // This adds to the caller's list itself, so the caller sees the
                                // attachments even though fromMailItem returns null when a later
                                // step fails.
                                metadataFields.Add(metadataField);
                                File.Delete(tempFile);
                            }
                        }
                    }
                }


                // Only To recipients are collected; the CC and BCC helpers are not called here.
                emailMessage.recipients = getRecipients(mailItem.Recipients).ToArray();

                emailMessage.message = mailItem.HTMLBody;
                // The "o" format with a UTC time gives a round-trip string ending in "Z".
                emailMessage.send = mailItem.ReceivedTime.ToUniversalTime()
                    .ToString("o", CultureInfo.InvariantCulture);
                emailMessage.metadataFields = metadataFields;
                return emailMessage;
            }
            catch (Exception e)
            {
                LOGGER.Error("Error in building message", e);
                return null;
            }
        }

        public static string getSmtpAddress(MailItem mailItem)
        {
            try
            {
                var smtpAddress = "http://schemas.microsoft.com/mapi/proptag/0x5D01001F";
                dynamic mailSmtpAddress = mailItem.PropertyAccessor.GetProperty(smtpAddress);
                return mailSmtpAddress;
            }
            catch (Exception)
            {
                // Failure returns "" rather than null, and fromMailItem treats both as missing.
                return "";
            }
        }

        /// <summary>
        /// Outlook raises an error for a property the item does not have, such as the reply id of a
        /// mail that answers nothing; that reads as null here.
        /// </summary>
        public static string getOptionalProperty(MailItem mailItem, string propertyUrl)
        {
            try
            {
                return mailItem.PropertyAccessor.GetProperty(propertyUrl);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static List<string> getRecipients(Recipients recipients)
        {
            var recipientList = new List<string>();
            // The catch skips any recipient whose property read fails, so the rest are still
            // collected; the read comes before the type check, so the skipped one may not be a To
            // recipient at all.
            foreach (Recipient recipient in recipients)
            {
                try
                {
                    var prSmtpEmail = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";

                    dynamic recip = recipient.PropertyAccessor.GetProperty(prSmtpEmail);
                    if (recipient.Type == (int)OlMailRecipientType.olTo)
                    {
                        recipientList.Add(recip);
                    }
                }
                catch (Exception)
                {
                }
            }

            return recipientList;
        }

        /// <summary>
        /// This keeps CC entries the same way, but a failed property read is not caught here and
        /// goes to the caller; getRecipientsBCC below behaves the same for BCC.
        /// </summary>
        public static List<string> getRecipientsCC(Recipients recipients)
        {
            var recipientList = new List<string>();
            foreach (Recipient recipient in recipients)
            {
                var prSmtpEmail = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
                dynamic recip = recipient.PropertyAccessor.GetProperty(prSmtpEmail);
                if (recipient.Type == (int)OlMailRecipientType.olCC)
                {
                    recipientList.Add(recip);
                }
            }

            return recipientList;
        }

        public static List<string> getRecipientsBCC(Recipients recipients)
        {
            var recipientList = new List<string>();
            foreach (Recipient recipient in recipients)
            {
                var prSmtpEmail = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
                dynamic recip = recipient.PropertyAccessor.GetProperty(prSmtpEmail);
                if (recipient.Type == (int)OlMailRecipientType.olBCC)
                {
                    recipientList.Add(recip);
                }
            }

            return recipientList;
        }
    }
}
