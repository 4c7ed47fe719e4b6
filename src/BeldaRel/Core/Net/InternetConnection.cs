/*
 * Tests connectivity by trying to open a stream to one fixed web address. Any exception counts as
 * no connection.
 */
using System.Net;

namespace BeldaRel.Core.Net
{
    public class InternetConnection
    {
        public static bool CheckForInternetConnection()
        {
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    // The stream is closed at once, because only whether it opens matters.
                    using (webClient.OpenRead("http://www.google.com"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
