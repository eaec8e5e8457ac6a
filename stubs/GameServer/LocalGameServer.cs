// Stands in for the game's server: a plain HTTP/1.1 server on 127.0.0.1 that answers each request
// with the data file for its path, and logs every request it gets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServerStandIn
{
    /// <summary>
    /// Answers the client from a folder of data files, one per request path: the request
    /// "POST /client/init/?rand=x" is answered with the file "client/init.json", whose bytes are sent
    /// unchanged (a pack's bytes as well as a JSON answer). Next to an answer file, "NAME.code" may
    /// hold the HTTP status code to send (200 when absent) and "NAME.delay" the milliseconds to wait
    /// before answering. A path without a file gets 404.
    /// </summary>
    public sealed class LocalGameServer : IDisposable
    {
        private readonly string _dataFolder;
        private readonly TcpListener _listener;
        private readonly List<ServerRequest> _requests = new List<ServerRequest>();
        private Thread _thread;
        private volatile bool _running;

        /// <summary>Where each request is logged; the console when not set.</summary>
        public Action<string> Log = Console.WriteLine;

        public LocalGameServer(string dataFolder, int port = 0)
        {
            if (!Directory.Exists(dataFolder))
            {
                throw new DirectoryNotFoundException("no data folder: " + dataFolder);
            }
            _dataFolder = Path.GetFullPath(dataFolder);
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get; private set; }

        /// <summary>The address to give the client as its server, e.g. "127.0.0.1:5123".</summary>
        public string Address
        {
            get { return "127.0.0.1:" + Port.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>The requests received so far, in order.</summary>
        public List<ServerRequest> Requests
        {
            get { lock (_requests) { return new List<ServerRequest>(_requests); } }
        }

        public void Start()
        {
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _running = true;
            _thread = new Thread(AcceptLoop) { IsBackground = true, Name = "game server stand-in" };
            _thread.Start();
            Write("game server listening on http://" + Address + "/ answering from " + _dataFolder);
        }

        public void Stop()
        {
            if (!_running)
            {
                return;
            }
            _running = false;
            _listener.Stop();
        }

        public void Dispose()
        {
            Stop();
        }

        private void AcceptLoop()
        {
            while (_running)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var request = ReadRequest(stream);
                    if (request == null)
                    {
                        return;
                    }
                    lock (_requests)
                    {
                        _requests.Add(request);
                    }
                    var answer = FindAnswer(request.Path);
                    Write(string.Format(CultureInfo.InvariantCulture, "game server: {0} /{1} {2} -> {3}{4}", request.Method, request.Path,
                        FormatFields(request.Fields), answer.Code, answer.File != null ? " " + answer.File : " (no data file)"));
                    if (answer.DelayMs > 0)
                    {
                        Thread.Sleep(answer.DelayMs);
                    }
                    WriteResponse(stream, answer.Code, answer.Body);
                }
                catch (IOException)
                {
                    // The client went away before the answer was written.
                }
            }
        }

        private sealed class Answer
        {
            public int Code;
            public byte[] Body;
            public string File;
            public int DelayMs;
        }

        private Answer FindAnswer(string path)
        {
            var relative = path.Trim('/');
            var file = string.IsNullOrEmpty(relative) ? null : Path.GetFullPath(Path.Combine(_dataFolder, relative + ".json"));
            if (file == null || !file.StartsWith(_dataFolder, StringComparison.Ordinal) || !System.IO.File.Exists(file))
            {
                return new Answer { Code = 404, Body = Encoding.UTF8.GetBytes("{\"status\":\"error\",\"message\":\"unknown request: " + relative + "\"}") };
            }
            var answer = new Answer { Code = 200, Body = System.IO.File.ReadAllBytes(file), File = relative + ".json" };
            var stem = file.Substring(0, file.Length - ".json".Length);
            if (System.IO.File.Exists(stem + ".code"))
            {
                answer.Code = int.Parse(System.IO.File.ReadAllText(stem + ".code").Trim(), CultureInfo.InvariantCulture);
            }
            if (System.IO.File.Exists(stem + ".delay"))
            {
                answer.DelayMs = int.Parse(System.IO.File.ReadAllText(stem + ".delay").Trim(), CultureInfo.InvariantCulture);
            }
            return answer;
        }

        private static ServerRequest ReadRequest(Stream stream)
        {
            var headerBytes = new List<byte>();
            // Headers end with an empty line.
            while (true)
            {
                var b = stream.ReadByte();
                // A plain HTTP server: a TLS handshake (its first byte 0x16) is refused by closing.
                if (b < 0 || (b == 0x16 && headerBytes.Count == 0))
                {
                    return null;
                }
                headerBytes.Add((byte)b);
                var n = headerBytes.Count;
                if (n >= 4 && headerBytes[n - 4] == '\r' && headerBytes[n - 3] == '\n' && headerBytes[n - 2] == '\r' && headerBytes[n - 1] == '\n')
                {
                    break;
                }
            }
            var lines = Encoding.ASCII.GetString(headerBytes.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
            var first = lines[0].Split(' ');
            if (first.Length < 2)
            {
                return null;
            }
            var request = new ServerRequest { Method = first[0] };
            var target = first[1];
            var query = string.Empty;
            var q = target.IndexOf('?');
            if (q >= 0)
            {
                query = target.Substring(q + 1);
                target = target.Substring(0, q);
            }
            request.Path = Uri.UnescapeDataString(target).TrimStart('/');
            request.Query = ParseUrlEncoded(query);

            var contentLength = 0;
            var contentType = string.Empty;
            for (var i = 1; i < lines.Length; i++)
            {
                var colon = lines[i].IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }
                var name = lines[i].Substring(0, colon).Trim();
                var value = lines[i].Substring(colon + 1).Trim();
                request.Headers[name] = value;
                if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                {
                    contentLength = int.Parse(value, CultureInfo.InvariantCulture);
                }
                else if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    contentType = value;
                }
            }

            var body = new byte[contentLength];
            var read = 0;
            while (read < contentLength)
            {
                var r = stream.Read(body, read, contentLength - read);
                if (r <= 0)
                {
                    break;
                }
                read += r;
            }
            request.Body = Encoding.UTF8.GetString(body, 0, read);
            if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                request.Fields = ParseMultipart(request.Body, contentType);
            }
            else
            {
                request.Fields = ParseUrlEncoded(request.Body);
            }
            return request;
        }

        private static Dictionary<string, string> ParseUrlEncoded(string text)
        {
            var fields = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(text))
            {
                return fields;
            }
            foreach (var pair in text.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                var eq = pair.IndexOf('=');
                var key = eq < 0 ? pair : pair.Substring(0, eq);
                var value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
                fields[Decode(key)] = Decode(value);
            }
            return fields;
        }

        private static string Decode(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        private static Dictionary<string, string> ParseMultipart(string body, string contentType)
        {
            var fields = new Dictionary<string, string>();
            var marker = "boundary=";
            var at = contentType.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
            if (at < 0)
            {
                return fields;
            }
            var boundary = "--" + contentType.Substring(at + marker.Length).Trim('"');
            foreach (var part in body.Split(new[] { boundary }, StringSplitOptions.None))
            {
                var split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (split < 0)
                {
                    continue;
                }
                var head = part.Substring(0, split);
                var nameAt = head.IndexOf("; name=", StringComparison.Ordinal);
                if (nameAt < 0)
                {
                    continue;
                }
                // The name is a quoted string or a plain token (name="title" or name=title).
                nameAt += 7;
                var quoted = nameAt < head.Length && head[nameAt] == '"';
                var nameEnd = quoted ? head.IndexOf('"', nameAt + 1) : head.IndexOfAny(new[] { ';', '\r', '\n' }, nameAt);
                var name = quoted ? head.Substring(nameAt + 1, nameEnd - nameAt - 1)
                    : head.Substring(nameAt, (nameEnd < 0 ? head.Length : nameEnd) - nameAt).Trim();
                var value = part.Substring(split + 4);
                if (value.EndsWith("\r\n", StringComparison.Ordinal))
                {
                    value = value.Substring(0, value.Length - 2);
                }
                fields[name] = value;
            }
            return fields;
        }

        private static void WriteResponse(Stream stream, int code, byte[] bytes)
        {
            var head = string.Format(CultureInfo.InvariantCulture,
                "HTTP/1.1 {0} {1}\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",
                code, Reason(code), bytes.Length);
            var headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        private static string Reason(int code)
        {
            switch (code)
            {
                case 200: return "OK";
                case 404: return "Not Found";
                case 500: return "Internal Server Error";
                case 503: return "Service Unavailable";
                default: return "Status";
            }
        }

        private static string FormatFields(Dictionary<string, string> fields)
        {
            if (fields == null || fields.Count == 0)
            {
                return "{}";
            }
            var parts = new List<string>();
            foreach (var pair in fields)
            {
                parts.Add(pair.Key + "=" + pair.Value);
            }
            return "{" + string.Join(", ", parts) + "}";
        }

        private void Write(string line)
        {
            var log = Log;
            if (log != null)
            {
                log(line);
            }
        }
    }

    /// <summary>One request the stand-in server received.</summary>
    public sealed class ServerRequest
    {
        public string Method;
        public string Path;
        public Dictionary<string, string> Query = new Dictionary<string, string>();
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> Fields = new Dictionary<string, string>();
        public string Body;
    }
}
