using System;
using System.Net;

namespace RenleNo.Utils.Web
{
    /// <summary>
    /// GZip capable WebClient to handle gzipped http responses 
    /// => necessary because of Windows Azure Storage Blob returns resources gzipped but does not announce that explicitly.
    /// </summary>
    public class GZipWebClient : WebClient
    {
        public bool RangeSpecified { get; set; }
        public long RangeFrom { get; set; }
        public long RangeTo { get; set; }
        
        protected override WebRequest GetWebRequest(Uri address)
        {
            var webRequest = (HttpWebRequest)base.GetWebRequest(address);
            if (RangeSpecified)
            {
                webRequest.AddRange(RangeFrom, RangeTo);
            }
            webRequest.AutomaticDecompression = DecompressionMethods.GZip |
                                                 DecompressionMethods.Deflate;
            return webRequest;
        }

    }
}
