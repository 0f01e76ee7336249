/*
 * Holds the user ID and token pair that the external login provider supplies as authentication
 * data.
 */
namespace PrileTia.Endgods.Net.External.Authen.FaceBookAuthen {
	public class FacebookAuthenData : IAuthenData {
		public FacebookAuthenData() {
		}

		#region IAuthenData implementation
		public string UserId {
			get;
			set;
		}

		public string Token {
			get;
			set;
		}
		#endregion
	}
}
