namespace PrileTia.Endgods.Net.Web
{
	/// <summary>
	/// Why a web API call brought no answer: the server could not be reached, answered with an HTTP
	/// error, or sent a body that is not the expected JSON.
	/// </summary>
	public class GenericWebErrorResponse
	{
		public string Name { get; set; }

		public string Message { get; set; }
	}
}
