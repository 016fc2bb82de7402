// Stands in for an ADR 6000 recorder: its HTTP server, with a clock, a few files and a configuration package.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace Tormera.Devices.DataCollection.Stubs
{
    /// <summary>
    /// Serves /data (the XML directory), /data/&lt;file&gt;, /CurrentDateTime (GET, and POST
    /// "time=..."), /configuration/current/details, /configuration/pending (multipart upload) and
    /// /configuration/pending/activate on 127.0.0.1 and a free port, from its own state.
    /// </summary>
    public sealed class Adr6000Server : IDisposable
    {
        private const string DeviceTimeFormat = "yyyy-MM-ddTHH:mm:ssZ";
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<StoredFile> _files = new List<StoredFile>();
        private readonly HashSet<string> _refused = new HashSet<string>();
        private readonly object _lock = new object();
        private TimeSpan _clockOffset;

        public Adr6000Server()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();

            DeviceName = "127.0.0.1:" + port.ToString(CultureInfo.InvariantCulture);
            _listener.Prefixes.Add("http://" + DeviceName + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The device name setting that reaches this server.
        /// </summary>
        public string DeviceName { get; }

        /// <summary>
        /// The device's clock, in UTC; it runs on from whatever it is set to.
        /// </summary>
        public DateTime Clock
        {
            get { lock (_lock) return DateTime.UtcNow + _clockOffset; }
            set { lock (_lock) _clockOffset = value - DateTime.UtcNow; }
        }

        /// <summary>
        /// How the clock is written in answers.
        /// </summary>
        public string TimeFormat { get; set; } = DeviceTimeFormat;

        public byte[] CurrentConfiguration { get; set; }

        public byte[] PendingConfiguration { get; set; }

        /// <summary>
        /// A file the directory lists; type may be null, for a file typed by its extension.
        /// </summary>
        public void AddFile(string name, string type, DateTime modified, byte[] data)
        {
            lock (_lock) _files.Add(new StoredFile { Name = name, Type = type, Modified = modified, Data = data });
        }

        /// <summary>
        /// From now on, requests for path are answered 403 Forbidden.
        /// </summary>
        public void Refuse(string path)
        {
            lock (_lock) _refused.Add(path);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }

                var status = 200;
                byte[] body;
                lock (_lock)
                {
                    body = Answer(context.Request, ref status);
                }

                context.Response.StatusCode = status;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private byte[] Answer(HttpListenerRequest request, ref int status)
        {
            var path = request.Url.AbsolutePath;
            var post = request.HttpMethod == "POST";
            var received = ReadAll(request.InputStream);

            if (_refused.Contains(path))
            {
                status = 403;
                return new byte[0];
            }

            if (path == "/data" && !post) return Directory();

            if (path.StartsWith("/data/", StringComparison.Ordinal) && !post)
            {
                var file = _files.FirstOrDefault(f => "/data/" + f.Name == path);
                if (file != null) return file.Data;
            }
            else if (path == "/CurrentDateTime")
            {
                if (post)
                {
                    var time = Form(received).TryGetValue("time", out var value) ? value : string.Empty;
                    if (!DateTime.TryParseExact(time, DeviceTimeFormat, CultureInfo.InvariantCulture,
                            DateTimeStyles.AdjustToUniversal, out var newTime))
                    {
                        status = 400;
                        return new byte[0];
                    }

                    Clock = newTime;
                }

                return Encoding.UTF8.GetBytes(Clock.ToString(TimeFormat, CultureInfo.InvariantCulture));
            }
            else if (path == "/configuration/current/details" && !post && CurrentConfiguration != null)
            {
                return CurrentConfiguration;
            }
            else if (path == "/configuration/pending" && post)
            {
                PendingConfiguration = UploadedFile(request.ContentType, received);
                if (PendingConfiguration != null) return new byte[0];
                status = 400;
                return new byte[0];
            }
            else if (path == "/configuration/pending/activate" && !post)
            {
                if (PendingConfiguration == null)
                {
                    status = 409;
                    return new byte[0];
                }

                CurrentConfiguration = PendingConfiguration;
                PendingConfiguration = null;
                return new byte[0];
            }

            status = 404;
            return new byte[0];
        }

        private byte[] Directory()
        {
            var document = new XmlDocument();
            var directory = document.AppendChild(document.CreateElement("directory"));
            foreach (var file in _files)
            {
                var element = document.CreateElement("file");
                element.SetAttribute("url", "/" + file.Name);
                element.SetAttribute("size", file.Data.Length.ToString(CultureInfo.InvariantCulture));
                if (file.Type != null) element.SetAttribute("type", file.Type);
                element.SetAttribute("modified", file.Modified.ToString("s", CultureInfo.InvariantCulture));
                directory.AppendChild(element);
            }

            return Encoding.UTF8.GetBytes(document.OuterXml);
        }

        private static Dictionary<string, string> Form(byte[] body)
        {
            return Encoding.UTF8.GetString(body)
                .Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .ToDictionary(pair => WebUtility.UrlDecode(pair[0]), pair => pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : string.Empty);
        }

        /// <summary>
        /// The content of the first part of a multipart/form-data body that carries a file, or null.
        /// </summary>
        private static byte[] UploadedFile(string contentType, byte[] body)
        {
            const string boundaryKey = "boundary=";
            var at = contentType?.IndexOf(boundaryKey, StringComparison.OrdinalIgnoreCase) ?? -1;
            if (at < 0) return null;
            var delimiter = Encoding.ASCII.GetBytes("--" + contentType.Substring(at + boundaryKey.Length).Trim('"'));
            var blankLine = Encoding.ASCII.GetBytes("\r\n\r\n");

            var partStart = IndexOf(body, delimiter, 0);
            while (partStart >= 0)
            {
                var headerEnd = IndexOf(body, blankLine, partStart);
                if (headerEnd < 0) return null;
                var contentStart = headerEnd + blankLine.Length;
                var next = IndexOf(body, delimiter, contentStart);
                if (next < 0) return null;

                var headers = Encoding.UTF8.GetString(body, partStart, headerEnd - partStart);
                if (headers.Contains("filename=")) return body.Skip(contentStart).Take(next - 2 - contentStart).ToArray();
                partStart = next;
            }

            return null;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            for (var i = start; i <= data.Length - pattern.Length; i++)
            {
                var j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }

            return -1;
        }

        private static byte[] ReadAll(Stream stream)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);
            return data.ToArray();
        }

        private class StoredFile
        {
            public string Name;
            public string Type;
            public DateTime Modified;
            public byte[] Data;
        }
    }
}
