/*
 * Three int ids make up a team logo; ToString returns them as JSON, e.g.
 * {"Foreground":1,"Background":2,"Frame":3}.
 */
namespace PrileTia.Endgods.Domain
{
	using Newtonsoft.Json;

	public class TeamLogo
	{
		public int Foreground { get; set; }
		public int Background { get; set; }
		public int Frame { get; set; }

		public override string ToString()
		{
			return JsonConvert.SerializeObject(this);
		}
	}
}
