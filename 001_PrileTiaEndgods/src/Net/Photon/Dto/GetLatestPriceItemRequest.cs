/*
 * Item price list message with hand-written binary serialization. The layout is the ItemType enum
 * first, then an int count, then seven fields for each ItemPriceInfo. Unlike the hero price
 * layout, it has no BuyNowGem. Serialize and Deserialize walk this layout in the same order, so a
 * change to either method must be mirrored in the other.
 */
using System.Collections.Generic;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.UserType;
using PrileTia.Endgods.Util; 

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class GetLatestPriceItemRequest : BaseRequestMsg
    {
        public ItemType itemType;
    }

    public class GetLatestPriceItemResponse : BaseResponseMsg
    {
        public ItemType itemType;
        public List<ItemPriceInfo> LatestItemPriceInfos;

        /// <summary>
        /// Casting obj throws if obj is any other type, and a null price list throws at the Count
        /// read. Example: a list of one entry writes the enum, a count of 1, then seven field
        /// writes.
        /// </summary>
        public static byte[] Serialize(object obj)
        {
            GetLatestPriceItemResponse response = (GetLatestPriceItemResponse)obj;
            int count = response.LatestItemPriceInfos.Count;

            using (BinSerializer bin = new BinSerializer())
            {
                // The enum is written ahead of the count because Deserialize reads it at that same
                // position.
                bin.SerializeEnum(ref response.itemType);
                bin.Serialize(ref count);

                foreach (var info in response.LatestItemPriceInfos)
                {
                    bin.Serialize(ref info.ItemId);
                    bin.Serialize(ref info.Gold);
                    bin.Serialize(ref info.Gem);
                    bin.Serialize(ref info.GiftGem);
                    bin.Serialize(ref info.isLimitedEdition);
                    bin.Serialize(ref info.UnitAvailable);
                    bin.Serialize(ref info.AvailableBefore);
                }

                return bin.GetBuffer();
            }
        }

        /// <summary>
        /// Reads itemType straight into the new response, then the count, then seven fields for
        /// each entry. A count of zero gives an empty list, and a negative count makes the List
        /// constructor throw before any entry is read.
        /// </summary>
        public static object Deserialize(byte[] arg)
        {
            GetLatestPriceItemResponse reponseObject = new GetLatestPriceItemResponse();

            using (BinSerializer bin = new BinSerializer(arg))
            {
                int count = 0;
                bin.SerializeEnum(ref reponseObject.itemType);
                bin.Serialize(ref count);
                List<ItemPriceInfo> itemList = new List<ItemPriceInfo>(count);

                for (int i = 0; i < count; ++i)
                {
                    ItemPriceInfo info = new ItemPriceInfo();
                    bin.Serialize(ref info.ItemId);
                    bin.Serialize(ref info.Gold);
                    bin.Serialize(ref info.Gem);
                    bin.Serialize(ref info.GiftGem);
                    bin.Serialize(ref info.isLimitedEdition);
                    bin.Serialize(ref info.UnitAvailable);
                    bin.Serialize(ref info.AvailableBefore);
                    
                    itemList.Add(info);
                }
                reponseObject.LatestItemPriceInfos = itemList;

                return reponseObject;
            }
        }
    }
}
