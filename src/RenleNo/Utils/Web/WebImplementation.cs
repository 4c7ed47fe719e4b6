using System;
using System.Text;

namespace RenleNo.Utils.Web
{
    public static class WebImplementation
    {
        /// <summary>
        /// The response body as text, or null on any failure.
        /// </summary>
        public static string GetStringContentFromHttp(string url)
        {
            try
            {
                using (var client = new GZipWebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    return client.DownloadString(url);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
