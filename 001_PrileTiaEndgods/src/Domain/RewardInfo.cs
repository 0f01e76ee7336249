/*
 * Holds Gold and Gem amounts plus hero, skin, portrait and frame id lists; the lists start null.
 */
namespace PrileTia.Endgods.Domain
{
	using System.Collections.Generic;

	public class RewardInfo
	{
		public int Gold { get; set; }
		public int Gem { get; set; }
		public List<int> Hero { get; set; }
		public List<int> Skin { get; set; }
		public List<int> Portrait { get; set; }
		public List<int> Frame { get; set; }
	}
}
