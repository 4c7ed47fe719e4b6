/*
 * Declares HTTP calls where every member reports its outcome through an
 * AppOrCloudInitializationResult out parameter and takes request headers as a name-to-value
 * dictionary. Post, PostString, PutString, Get, GetString and MultiPartPost leave headers
 * optional, while Put and Delete require them and Put also takes a CancellationToken.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using RenleNo.Models;

namespace RenleNo.Utils.Web
{
    public interface Web
    {
        string Post(string url, byte[] data, out AppOrCloudInitializationResult result, IDictionary<string, string> headers = null);
        /// <summary>
        /// Like the Post above, with the response headers also returned through an out
        /// WebHeaderCollection.
        /// </summary>
        string Post(string url, byte[] data, out AppOrCloudInitializationResult result, out WebHeaderCollection responseHeaders, IDictionary<string, string> headers = null);
        string PostString(string url, string data, out AppOrCloudInitializationResult result, IDictionary<string, string> headers = null);
        string PutString(string url, string data, out AppOrCloudInitializationResult result, IDictionary<string, string> headers = null);
        string Put(string url, byte[] data, IDictionary<string, string> headers, CancellationToken cancellation, out AppOrCloudInitializationResult result);
        /// <summary>
        /// Adds the HttpWebResponse as an out value alongside the returned body string.
        /// </summary>
        string Put(string url, byte[] data, IDictionary<string, string> headers, CancellationToken cancellation, out AppOrCloudInitializationResult result, out HttpWebResponse response);
        /// <summary>
        /// These overloads take the body from a Stream rather than a byte array.
        /// </summary>
        string Put(string url, Stream dataStream, IDictionary<string, string> headers, CancellationToken cancellation, out AppOrCloudInitializationResult result);
        string Put(string url, Stream dataStream, IDictionary<string, string> headers, CancellationToken cancellation, out AppOrCloudInitializationResult result, out HttpWebResponse response);
        byte[] Get(string url, out AppOrCloudInitializationResult result, IDictionary<string, string> headers = null);
        string GetString(string url, out AppOrCloudInitializationResult result, IDictionary<string, string> headers = null);
        string MultiPartPost(string url, IDictionary<string, object> data, out AppOrCloudInitializationResult result, IDictionary<string, string> headers = null);
        /// <summary>
        /// Returns nothing, so the result out value is the only outcome signal.
        /// </summary>
        void Delete(string url, IDictionary<string, string> headers, out AppOrCloudInitializationResult result);
    }
}
