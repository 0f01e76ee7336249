/*
 * Holds an empty request for the donation reward list and a response carrying a list of
 * DonationReward objects, plus a dictionary that maps long keys to int values.
 */
using PrileTia.Endgods.Domain;
using System.Collections.Generic;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class GetDonationRewardListRequest : BaseRequestMsg
    {
    }

    public class GetDonationRewardListResponse : BaseResponseMsg
    {
        private List<DonationReward> _donationRewards;
        public List<DonationReward> DonationRewards
        {
            get { return _donationRewards; }
            set { _donationRewards = value; }
        }

        private Dictionary<long, int> _myDonations;
        public Dictionary<long, int> MyDonations
        {
            get { return _myDonations; }
            set { _myDonations = value; }
        }

        /// <summary>
        /// Both collections start out empty instead of null, so callers can enumerate them or add
        /// to them without a null check.
        /// </summary>
        public GetDonationRewardListResponse()
        {
            DonationRewards = new List<DonationReward>();
            MyDonations = new Dictionary<long, int>();
        }
    }
}
