/*
 * Builds multipart/form-data request bodies and posts them with HttpWebRequest.
 * MultipartFormDataPost picks a random boundary and gets a configured POST request from
 * CreateWebRequestToPostFormStreamAvailable. SetMultipartPostRequest then writes every part
 * straight into the request stream, after which the stream is closed and the response read.
 * PostForm instead sends an already built byte array through CreateWebRequestToPostForm, which
 * copies it in chunks with CopyStreamTo. GetMultipartFormData builds such a body in memory, using
 * the same part and footer layout as the streaming writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace RenleNo.Utils.Web
{
	public static class FormUpload
	{
		/// <summary>
		/// Part headers, plain values, separators and the footer are all turned into bytes with
		/// UTF-8, so non-ASCII names and values go out as UTF-8.
		/// </summary>
		private static readonly Encoding encoding = Encoding.UTF8;
		public static HttpWebResponse MultipartFormDataPost(string postUrl, string userAgent, IDictionary<string, object> postParameters, IDictionary<string, string> headers = null)
		{
		    // The N format gives the Guid as 32 hex digits without hyphens, so the boundary is ten
		    // dashes followed by those digits; each part then opens with two more dashes in front
		    // of it.
		    var formDataBoundary = string.Format("----------{0:N}", Guid.NewGuid());
		    var contentType = "multipart/form-data; boundary=" + formDataBoundary;

		    var request = CreateWebRequestToPostFormStreamAvailable(postUrl, contentType, userAgent, headers);
		    // One hour is 3,600,000 ms; both the overall timeout and the per read/write timeout
		    // are raised so a long upload is not cut off.
		    request.Timeout = (int)TimeSpan.FromHours(1).TotalMilliseconds;
		    request.ReadWriteTimeout = (int)TimeSpan.FromHours(1).TotalMilliseconds;
            

            long totalContentLength;
            SetMultipartPostRequest(request, postParameters, formDataBoundary, out totalContentLength);

		    request.GetRequestStream().Close();
		    return request.GetResponse() as HttpWebResponse;
		}

		/// <summary>
		/// The array is wrapped in a MemoryStream whose Length becomes ContentLength; the body is
		/// fully written inside CreateWebRequestToPostForm, so the stream can be closed before the
		/// response is requested.
		/// </summary>
		private static HttpWebResponse PostForm(string postUrl, string userAgent, string contentType, byte[] formData, IEnumerable<KeyValuePair<string, string>> headers)
		{
			var formDataStream = new MemoryStream(formData);
			var request = CreateWebRequestToPostForm(postUrl, contentType, userAgent, headers, formDataStream);
			formDataStream.Close();

		    return request.GetResponse() as HttpWebResponse;
		}

        /// <summary>
        /// Copies the whole source, from its beginning, to the destination, but does not sets the destination to the begining of stream ad so on...
        /// Follow after using if necessary.
        /// </summary>
        /// <param name="srcStream"></param>
        /// <param name="destStream"></param>
        private static void CopyStreamTo(Stream srcStream, Stream destStream, out long contentLength)
        {
            // The source must support Length and Position; its whole length is copied regardless
            // of where it was positioned, and that length is reported as contentLength.
            contentLength = srcStream.Length;
            srcStream.Position = 0;

            int bytesCount = 32 * 1024;
            long dataSended = 0;
            var buffer = new byte[bytesCount];

            // Copies in chunks of at most 32 KB: a 70,000-byte source goes out as 32,768, 32,768
            // and 4,464 bytes, the last chunk shrunk to what is left.
            while(dataSended < contentLength)
            {
                long dataToSend = contentLength - dataSended;
                int actualBufferSize = bytesCount;
                if (dataToSend < bytesCount)
                {
                    actualBufferSize = (int)dataToSend;
                }

                int remaining = actualBufferSize;
                long destOffset = 0;

                int read;
                // Read may return fewer bytes than asked for, so it is repeated, advancing the
                // offset, until the chunk is full before anything is written.
                while (remaining != 0)
                {
                    read = srcStream.Read(buffer, (int) destOffset, remaining);
                    destOffset += read;
                    remaining -= read;
                }

                var dataRead = actualBufferSize;
                destStream.Write(buffer, 0, dataRead);
                destStream.Flush();

                dataSended += actualBufferSize;
            }
        }

		/// <summary>
		/// Returns a POST request with the given content type and user agent and a fresh
		/// CookieContainer, so no cookies are carried over from other requests.
		/// </summary>
		private static HttpWebRequest CreateWebRequestToPostFormStreamAvailable(string postUrl, string contentType, string userAgent, IEnumerable<KeyValuePair<string, string>> headers)
		{
			var request = WebRequest.Create(postUrl) as HttpWebRequest;
			// WebRequest.Create yields other request types for schemes such as ftp or file; those
			// are rejected here.
			if (request == null)
				throw new NullReferenceException("request is not a http request");

			request.Method = "POST";
			request.ContentType = contentType;
			request.UserAgent = userAgent;
			request.CookieContainer = new CookieContainer();

			if (headers != null)
			{
				foreach (var header in headers)
				{
					// User-Agent is a restricted header that Headers.Add rejects, so it is routed
					// to the UserAgent property, overriding the userAgent argument.
					if (header.Key == "User-Agent")
					{
						request.UserAgent = header.Value;
					}
					else
					{
                        request.Headers.Add(header.Key, header.Value);
					}
				}
			}

			return request;
		}

		private static WebRequest CreateWebRequestToPostForm(string postUrl, string contentType, string userAgent, IEnumerable<KeyValuePair<string, string>> headers, Stream contentStream)
		{
            var request = CreateWebRequestToPostFormStreamAvailable(postUrl, contentType, userAgent, headers);

			// ContentLength must be set before GetRequestStream, and it is taken from the whole
			// stream because CopyStreamTo sends it from position zero.
			request.ContentLength = contentStream.Length;
			using (var requestStream = request.GetRequestStream())
			{
                long contentLength;
                CopyStreamTo(contentStream, requestStream, out contentLength);

				requestStream.Close();
			}

			return request;
		}

        /// <summary>
        /// Writes each parameter as one part, parts separated by CRLF, then the closing boundary,
        /// adding every byte written to totalContentLength.
        /// </summary>
        private static void SetMultipartPostRequest(HttpWebRequest request, IEnumerable<KeyValuePair<string, object>> postParameters, string boundary, out long totalContentLength, bool closeRequestStream = false)
        {
            totalContentLength = 0;

            var requestStream = request.GetRequestStream();
            bool needsCLRF = false;
            byte[] currentData = null;

            foreach (var param in postParameters)
            {
                if (needsCLRF)
                {
                    // Add a CRLF to allow multiple parameters to be added.
                    // Skip it on the first parameter, add it to subsequent parameters.
					currentData = encoding.GetBytes("\r\n");
					requestStream.Write(currentData, 0, currentData.Length);
                    totalContentLength += currentData.Length;
                }

                needsCLRF = true;

                // FileParameter values become file parts; any other value is written as text
                // through string.Format, so a null value gives an empty body.
                var fileToUpload = param.Value as FileParameter;
                if (fileToUpload != null)
                {
                    // Add just the first part of this param, since we will write the file data directly to the Stream
					var header = string.Format(
					  "--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\";\r\nContent-Type: {3}\r\n\r\n",
					  boundary,
					  param.Key,
					  fileToUpload.FileName,
					  fileToUpload.ContentType ?? "application/octet-stream");

					// A null FileName leaves filename empty here, and a missing ContentType falls
					// back to application/octet-stream.
					currentData = encoding.GetBytes(header);
					requestStream.Write(currentData, 0, currentData.Length);
                    totalContentLength += currentData.Length;

			        // FileStream takes precedence over FileBinaryContent; when both are null the
			        // part carries only its header.
			        if (fileToUpload.FileStream != null)
			        {
				        long contentLength;
				        CopyStreamTo(fileToUpload.FileStream, requestStream, out contentLength);
				        totalContentLength += contentLength;
			        }
			        else if (fileToUpload.FileBinaryContent != null)
                    {
                        requestStream.Write(fileToUpload.FileBinaryContent, 0, fileToUpload.FileBinaryContent.Length);
                        totalContentLength += fileToUpload.FileBinaryContent.Length;
                    }
                }
                else
                {
					var postData = string.Format(
					  "--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}",
					  boundary,
					  param.Key,
					  param.Value);

					currentData = encoding.GetBytes(postData);

					requestStream.Write(currentData, 0, currentData.Length);
                    totalContentLength += currentData.Length;
                }
            }

            // Add the end of the request.
			var footer = "\r\n--" + boundary + "--\r\n";
			// The leading CRLF ends the last part's content before the closing boundary with its
			// two trailing dashes; with no parameters only this footer is written.
			currentData = encoding.GetBytes(footer);
            requestStream.Write(currentData, 0, currentData.Length);
            totalContentLength += currentData.Length;

            if (closeRequestStream)
                requestStream.Close();
        }

		/// <summary>
		/// Unlike the streaming writer, a file part here falls back to the parameter key when
		/// FileName is null, and always writes FileBinaryContent, never reading FileStream.
		/// </summary>
		private static byte[] GetMultipartFormData(IEnumerable<KeyValuePair<string, object>> postParameters, string boundary)
		{
			Stream formDataStream = new MemoryStream();
			bool needsCLRF = false;

			foreach (var param in postParameters)
			{
				if (needsCLRF)
				{
					formDataStream.Write(encoding.GetBytes("\r\n"), 0, encoding.GetByteCount("\r\n"));
				}

				needsCLRF = true;

				var fileToUpload = param.Value as FileParameter;
				if (fileToUpload != null)
				{
					var header = string.Format(
					  "--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\";\r\nContent-Type: {3}\r\n\r\n",
					  boundary,
					  param.Key,
					  fileToUpload.FileName ?? param.Key,
					  fileToUpload.ContentType ?? "application/octet-stream");

					formDataStream.Write(encoding.GetBytes(header), 0, encoding.GetByteCount(header));
                    formDataStream.Write(fileToUpload.FileBinaryContent, 0, fileToUpload.FileBinaryContent.Length);
				}
				else
				{
					var postData = string.Format(
					  "--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}",
					  boundary,
					  param.Key,
					  param.Value);
					formDataStream.Write(encoding.GetBytes(postData), 0, encoding.GetByteCount(postData));
				}
			}

			// Add the end of the request.  Start with a newline
			var footer = "\r\n--" + boundary + "--\r\n";
			formDataStream.Write(encoding.GetBytes(footer), 0, encoding.GetByteCount(footer));

			// Dump the Stream into a byte[]
			formDataStream.Position = 0;
			// The stream was rewound just before, so the single Read fills the array from the
			// first byte.
			var formData = new byte[formDataStream.Length];
			formDataStream.Read(formData, 0, formData.Length);
			formDataStream.Close();

			return formData;
		}
	}
}
