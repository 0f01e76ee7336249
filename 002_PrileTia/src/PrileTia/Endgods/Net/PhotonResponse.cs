using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net
{
	/// <summary>
	/// An answer from the lobby or game server. Payload is the response DTO, already read into the
	/// type its request was queued with.
	/// </summary>
	public class PhotonResponse
	{
		public ClientResponseCode ResponseCode { get; set; }

		public object Payload { get; set; }
	}
}
