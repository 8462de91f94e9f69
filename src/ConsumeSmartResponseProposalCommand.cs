/*
 * Identifies the email and the chosen proposal; the two property names become the JSON keys of the
 * consume request body.
 */
using System;

namespace QuariNor
{
    public class ConsumeSmartResponseProposalCommand
    {
        public String emailId { get; set; }
        public String smartResponseProposalId { get; set; }

        public override string ToString()
        {
            return "emailId: "+ this.emailId + ", smartResponseProposalId: "+ this.smartResponseProposalId;
        }
    }
}
