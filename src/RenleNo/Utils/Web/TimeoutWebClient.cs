using System.Net;

namespace RenleNo.Utils.Web
{
	public class TimeoutWebClient : WebClient
	{
		/// <summary>
		/// Set an explicit request timeout (in milliseconds) instead of using the WebRequest's default.
		/// </summary>
		public int Timeout { get; set; }

		protected override WebRequest GetWebRequest(System.Uri address)
		{
			WebRequest request = base.GetWebRequest(address);

			if (Timeout > 0)
			{
				request.Timeout = Timeout;

				HttpWebRequest http = request as HttpWebRequest;
				if (http != null)
				{
					http.ReadWriteTimeout = Timeout;
				}
			}
			return request;
		}
	}
}
