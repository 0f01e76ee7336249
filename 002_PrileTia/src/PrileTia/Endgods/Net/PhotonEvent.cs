using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net
{
	/// <summary>
	/// A message the lobby or game server pushes without a request. Payload is of the type
	/// PhotonClient.EventPayloadType gives for the code.
	/// </summary>
	public class PhotonEvent
	{
		public ClientEventCode EventCode { get; set; }

		public object Payload { get; set; }
	}
}
