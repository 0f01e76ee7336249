/*
 * Holds one hero's prices and availability as public fields; AvailableBefore, unlike
 * ItemPriceInfo's, may be null.
 */
namespace PrileTia.Endgods.Domain
{
    using System;

	public class HeroPriceInfo
	{
		public Int32 HeroId;
		public Int32 Gold;
		public Int32 Gem;
		public Int32 BuyNowGem;
		public Int32 GiftGem;
		public Boolean isLimitedEdition;
        public Int32 UnitAvailable;
		public DateTime? AvailableBefore;
	}
}
