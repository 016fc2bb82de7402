/*
 * Builds GET, form POST and multipart upload requests with HttpWebRequest and sends each through
 * Send, which writes any body, reads the whole answer into memory and turns the outcome into an
 * HttpTransferResult. A WebException that carries an HTTP response becomes Refused with an empty
 * body, and any other WebException becomes NoConnection; both are logged as warnings. Progress is
 * reported only by the GET overload that takes a provider.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using log4net;
using Tormera.Common;

namespace Tormera.Communications
{
    /// <summary>
    /// Transfers to and from a device with HttpWebRequest. A status other than success gives
    /// Refused; a request that gets no answer gives NoConnection.
    /// </summary>
    public class WebHttpTransfer : IHttpTransfer
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(WebHttpTransfer));

        public HttpTransferResult RetrieveUrlByHttp(string url)
        {
            // With no provider and no description, Send reports no progress.
            return RetrieveUrlByHttp(url, null, null);
        }

        public HttpTransferResult RetrieveUrlByHttp(string url, SimpleProgressProvider progress, string description)
        {
            var request = (HttpWebRequest) WebRequest.Create(url);
            request.Method = "GET";
            return Send(request, null, progress, description);
        }

        public HttpTransferResult PostToUrlByHttp(string url, string data)
        {
            var request = (HttpWebRequest) WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // The data is sent as UTF-8 exactly as given, and nothing here escapes it.
            return Send(request, Encoding.UTF8.GetBytes(data), null, null);
        }

        public HttpTransferResult UploadFile(string url, string fieldName, string path)
        {
            // Each upload gets a new random boundary, four dashes and 32 hex digits, which makes
            // it unlikely to appear inside the file bytes.
            var boundary = "----" + Guid.NewGuid().ToString("N");
            var request = (HttpWebRequest) WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;

            var body = new MemoryStream();
            var head = Encoding.UTF8.GetBytes(
                $"--{boundary}\r\nContent-Disposition: form-data; name=\"{fieldName}\"; filename=\"{Path.GetFileName(path)}\"\r\n" +
                "Content-Type: application/octet-stream\r\n\r\n");
            // The whole file is read into memory before sending. A missing or unreadable file
            // throws from here, outside Send's catch.
            var file = File.ReadAllBytes(path);
            // The CRLF separates the file bytes from the closing delimiter, and the delimiter's
            // trailing two dashes end the multipart body.
            var tail = Encoding.UTF8.GetBytes($"\r\n--{boundary}--\r\n");
            body.Write(head, 0, head.Length);
            body.Write(file, 0, file.Length);
            body.Write(tail, 0, tail.Length);

            return Send(request, body.ToArray(), null, null);
        }

        /// <summary>
        /// Writes the body, if any, and reads the whole answer, reporting the bytes read so far to
        /// progress when one is given.
        /// </summary>
        private HttpTransferResult Send(HttpWebRequest request, byte[] body, SimpleProgressProvider progress, string description)
        {
            try
            {
                if (body != null)
                {
                    // ContentLength must be set before GetRequestStream, and it equals the exact
                    // byte count of the body.
                    request.ContentLength = body.Length;
                    using (var requestStream = request.GetRequestStream())
                    {
                        requestStream.Write(body, 0, body.Length);
                    }
                }

                using (var response = (HttpWebResponse) request.GetResponse())
                using (var responseStream = response.GetResponseStream())
                {
                    var data = new MemoryStream();
                    var buffer = new byte[8192];
                    int read;
                    // If the response stream is null, the result is OK with an empty body.
                    while (responseStream != null && (read = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        data.Write(buffer, 0, read);
                        // The total is response.ContentLength, which is -1 when the server sends
                        // no length. With a 20000-byte answer read in full buffers, the reports
                        // are 8192, 16384 and then 20000 of 20000.
                        progress?.ReportProgress(description, response.ContentLength, data.Length);
                    }

                    return new HttpTransferResult(HttpProtocolResponse.OK, data.ToArray());
                }
            }
            catch (WebException exception)
            {
                // A response inside the exception means the server answered with an error status.
                // Closing that response releases the connection.
                if (exception.Response is HttpWebResponse response)
                {
                    _logger.WarnFormat("{0} {1} was answered {2} ({3}).", request.Method, request.RequestUri, (int) response.StatusCode, response.StatusDescription);
                    response.Close();
                    return new HttpTransferResult(HttpProtocolResponse.Refused, null);
                }

                _logger.Warn($"{request.Method} {request.RequestUri} got no answer.", exception);
                return new HttpTransferResult(HttpProtocolResponse.NoConnection, null);
            }
        }
    }
}
