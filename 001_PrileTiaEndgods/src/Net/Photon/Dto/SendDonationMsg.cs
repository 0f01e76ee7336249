/*
 * Two donation message pairs keyed by a long DonationId: one sends an amount and returns a gold
 * reward, the other returns a summary of DonationLog entries.
 */
using PrileTia.Endgods.Domain;
using System.Collections.Generic;
using PrileTia.Endgods.Domain.Enum;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class SendDonationRequest: BaseRequestMsg
    {
        public   long DonationId { get; set; }
        public   int Amount { get; set; }
    }

    public class SendDonationResponse: BaseResponseMsg
    {
        public   int GoldReward;
    }

    public class GetDonationSummaryRequest: BaseRequestMsg
    {
        public long DonationId { get; set; }
    }

    public class GetDonationSummaryResponse: BaseResponseMsg
    {
       public List<DonationLog> DonationSummary { get; set; }

        /// <summary>
        /// Starts the list empty, so a response with no logs carries an empty list rather than
        /// null.
        /// </summary>
        public GetDonationSummaryResponse()
        {
            DonationSummary = new List<DonationLog>();   
        }
    }
}
