/*
 * Carries one in-app purchase entry: product id, price, type, purchase cap, currency amounts and
 * id lists.
 */
namespace PrileTia.Endgods.Domain
{
    using System;
	using System.Collections.Generic;
    using PrileTia.Endgods.Domain.Enum;

	public class IAPShopInfo
	{
		public Int32 ItemId {get;set;}
		public String ProductId {get;set;}
		public Int32 Gold {get;set;}
		public Int32 Gem {get;set;}
		/// <summary>
		/// Hero, Skin and Portrait start null; nothing here creates them.
		/// </summary>
		public List<Int32> Hero {get;set;}
		public List<Int32> Skin {get;set;}
		public List<Int32> Portrait {get;set;}
		public Single Price {get;set;}
		public IAPType IAPType {get;set;}
		public Int32 MaxPurchases {get;set;}
	}
}
