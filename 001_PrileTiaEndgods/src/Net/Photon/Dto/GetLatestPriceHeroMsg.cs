/*
 * Hero price list message with hand-written binary serialization. Serialize writes an int count,
 * then eight fields for each HeroPriceInfo. Deserialize reads that same layout back into a fresh
 * response, calling BinSerializer.Serialize by ref on each field in turn. The two methods must
 * stay in lockstep, so adding, removing or reordering a field means changing both in the same way.
 */
using System.Collections.Generic;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.UserType;
using PrileTia.Endgods.Util;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class GetLatestPriceHeroRequest : BaseRequestMsg
    {
    }

    public class GetLatestPriceHeroResponse : BaseResponseMsg
    {
        public List<HeroPriceInfo> LatestHeroPriceInfos;

        /// <summary>
        /// Casting obj throws InvalidCastException if obj is any other type, and a null price list
        /// throws at the Count read before anything is written. Example: a list of two entries
        /// writes a count of 2, followed by sixteen field writes.
        /// </summary>
        public static byte[] Serialize(object obj)
        {
            GetLatestPriceHeroResponse response = (GetLatestPriceHeroResponse)obj;
            int count = response.LatestHeroPriceInfos.Count;

            using (BinSerializer bin = new BinSerializer())
            {
                bin.Serialize(ref count);

                foreach (var info in response.LatestHeroPriceInfos)
                {
                    bin.Serialize(ref info.HeroId);
                    bin.Serialize(ref info.Gold);
                    bin.Serialize(ref info.Gem);
                    bin.Serialize(ref info.BuyNowGem);
                    bin.Serialize(ref info.GiftGem);
                    bin.Serialize(ref info.isLimitedEdition);
                    bin.Serialize(ref info.UnitAvailable);
                    bin.Serialize(ref info.AvailableBefore);
                }

                return bin.GetBuffer();
            }
        }

        /// <summary>
        /// Reads the count first and presizes the list with it, then fills one new HeroPriceInfo
        /// per entry in the write order. A count of zero yields an empty list rather than a null
        /// one, and a negative count makes the List constructor throw.
        /// </summary>
        public static object Deserialize(byte[] arg)
        {
            GetLatestPriceHeroResponse reponseObject = new GetLatestPriceHeroResponse();

            using (BinSerializer bin = new BinSerializer(arg))
            {
                int count = 0;
                bin.Serialize(ref count);
                List<HeroPriceInfo> heroList = new List<HeroPriceInfo>(count);

                for (int i = 0; i < count; ++i)
                {
                    HeroPriceInfo info = new HeroPriceInfo();
                    bin.Serialize(ref info.HeroId);
                    bin.Serialize(ref info.Gold);
                    bin.Serialize(ref info.Gem);
                    bin.Serialize(ref info.BuyNowGem);
                    bin.Serialize(ref info.GiftGem);
                    bin.Serialize(ref info.isLimitedEdition);
                    bin.Serialize(ref info.UnitAvailable);
                    bin.Serialize(ref info.AvailableBefore);
                    heroList.Add(info);
                }
                reponseObject.LatestHeroPriceInfos = heroList;

                return reponseObject;
            }
        }
    }
}
