/*
 * Pairs a float Health value with an int Time as settable properties.
 */
namespace PrileTia.Endgods.Domain
{
	public class RatingInfo
	{
		public float Health { get; set; }
		public int Time { get; set; }
	}
}
