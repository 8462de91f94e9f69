/*
 * Carries an email message and the label chosen for it; Newtonsoft writes both property names
 * unchanged as the request's JSON keys.
 */
using System;

namespace QuariNor
{
    public class ClassifyGoldStandardCommand
    {
        public EmailMessage message { get; set; }
        public String goldStandardLabel { get; set; }

        public override string ToString()
        {
            return "messageId: " + message.messageId + ", \nlabel: " + goldStandardLabel; 
        }
    }
}
