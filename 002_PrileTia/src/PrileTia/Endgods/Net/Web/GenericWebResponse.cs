namespace PrileTia.Endgods.Net.Web
{
	/// <summary>
	/// A web API answer, handed to the request's success callback. Object is the response DTO,
	/// already read into the type the request was queued with.
	/// </summary>
	public class GenericWebResponse
	{
		public object Object { get; set; }
	}
}
