using Tormera.Common;

namespace Tormera.Communications
{
    public enum HttpProtocolResponse
    {
        OK,
        /// <summary>The server answered with a status other than success.</summary>
        Refused,
        /// <summary>No answer could be had from the server.</summary>
        NoConnection
    }

    /// <summary>
    /// What a transfer gave: how the server answered, and the body as text and as bytes.
    /// </summary>
    public class HttpTransferResult
    {
        public HttpTransferResult(HttpProtocolResponse response, byte[] dataB)
        {
            Response = response;
            DataB = dataB ?? new byte[0];
        }

        public HttpProtocolResponse Response { get; private set; }

        public byte[] DataB { get; private set; }

        /// <summary>
        /// The body read as UTF-8 text.
        /// </summary>
        public string Data => System.Text.Encoding.UTF8.GetString(DataB);
    }

    /// <summary>
    /// Transfers to and from a device over HTTP.
    /// </summary>
    public interface IHttpTransfer
    {
        HttpTransferResult RetrieveUrlByHttp(string url);

        /// <summary>
        /// Reports the bytes received so far through progress, with description as its text.
        /// </summary>
        HttpTransferResult RetrieveUrlByHttp(string url, SimpleProgressProvider progress, string description);

        /// <summary>
        /// Posts data as a form body, such as "time=...".
        /// </summary>
        HttpTransferResult PostToUrlByHttp(string url, string data);

        /// <summary>
        /// Uploads the file at path as a multipart form field named fieldName.
        /// </summary>
        HttpTransferResult UploadFile(string url, string fieldName, string path);
    }
}
