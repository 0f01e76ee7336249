/*
 * Holds one item's prices and availability as public fields; AvailableBefore is non-nullable, so
 * unset means DateTime.MinValue.
 */
namespace PrileTia.Endgods.Domain
{
    using System;

    public class ItemPriceInfo
    {
        public Int32 ItemId;
        public Int32 Gold;
        public Int32 Gem;
        public Int32 GiftGem;
        public Boolean isLimitedEdition;
        public Int32 UnitAvailable;
        public DateTime AvailableBefore;
    }
}
