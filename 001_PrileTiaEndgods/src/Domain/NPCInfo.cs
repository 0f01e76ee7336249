/*
 * Holds one NPC's hero, skin, scale, health, mana and name id as settable properties.
 */
namespace PrileTia.Endgods.Domain
{
	public class NPCInfo
	{
		public int HeroId { get; set; }
		public int SkinId { get; set; }
		public float Scale { get; set; }
		public int Health { get; set; }
		public int Mana { get; set; }
		public int NameId { get; set; }
	}
}
