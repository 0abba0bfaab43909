// Stand-in for the Orb web service: the calls ALE makes, answered from a media folder.
// One port answers https (login) and http (every other call): a connection whose first byte
// opens a TLS handshake is served through a self-signed certificate for localhost.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;

namespace OrbServer
{
    public class Server
    {
        const int MaxInactiveMinutes = 30;
        const int StatusOk = 0, StatusUpToDate = 1, StatusBadLogin = 5, StatusNoSession = 2, StatusNotFound = 3;

        static readonly string[] AudioExts = { ".mp3", ".wma", ".wav", ".m4a", ".aac", ".flac", ".ogg" };
        static readonly string[] PhotoExts = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" };
        static readonly string[] VideoExts = { ".avi", ".mpg", ".mpeg", ".wmv", ".mp4", ".mov", ".mkv", ".dvr-ms" };

        readonly string _Folder, _User, _Password;
        readonly TcpListener _Listener;
        readonly X509Certificate2 _Certificate = Certificates.Load(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OrbServer"), "localhost");
        readonly Dictionary<string, DateTime> _Sessions = new Dictionary<string, DateTime>();
        Thread _Thread;

        public Server(string folder, string user, string password, int port)
        {
            _Folder = Path.GetFullPath(folder);
            _User = user;
            _Password = password;
            _Listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>
        /// The update service's answers: the latest version of the program and the address of its
        /// download. Without a latest version the service is off.
        /// </summary>
        public Version LatestVersion { get; set; }
        public string DownloadUrl { get; set; }

        public int Port
        {
            get { return ((IPEndPoint)_Listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            _Listener.Start();
            _Thread = new Thread(AcceptLoop);
            _Thread.IsBackground = true;
            _Thread.Start();
        }

        public void Stop()
        {
            _Listener.Stop();
        }

        void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _Listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(delegate { Serve(client); });
                }
            }
            catch (SocketException)
            {
                // Stop closed the listener.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    byte[] first = new byte[1];
                    if (client.Client.Receive(first, SocketFlags.Peek) == 1 && first[0] == 0x16)
                    {
                        SslStream ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(_Certificate, false, System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Tls11 | System.Security.Authentication.SslProtocols.Tls, false);
                        stream = ssl;
                    }
                    string head = ReadHead(stream);
                    string[] requestLine = head.Split(new[] { "\r\n" }, StringSplitOptions.None)[0].Split(' ');
                    string host = head.Split(new[] { "\r\n" }, StringSplitOptions.None)
                        .Where(h => h.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
                        .Select(h => h.Substring(5).Trim()).FirstOrDefault() ?? "127.0.0.1:" + Port;
                    Response response = requestLine.Length >= 2 && requestLine[0] == "GET"
                        ? Route(requestLine[1], host)
                        : Response.Error(405, "Method Not Allowed");
                    response.WriteTo(stream);
                    stream.Flush();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("OrbServer: " + e.Message);
                }
            }
        }

        static string ReadHead(Stream stream)
        {
            StringBuilder head = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                head.Append((char)b);
                if (head.Length >= 4 && head.ToString(head.Length - 4, 4) == "\r\n\r\n")
                    break;
            }
            return head.ToString();
        }

        /// <summary>
        /// The service may sit under a path ("host/orb/xml/..."): only what follows /xml/ or /data/
        /// names the call.
        /// </summary>
        Response Route(string target, string host)
        {
            int q = target.IndexOf('?');
            string path = q < 0 ? target : target.Substring(0, q);
            NameValueCollection query = HttpUtility.ParseQueryString(q < 0 ? string.Empty : target.Substring(q + 1));
            if (LatestVersion != null && path.EndsWith("/UpgradeCheck.aspx", StringComparison.OrdinalIgnoreCase))
                return UpgradeCheck(query);
            int at = Math.Max(path.IndexOf("/xml/", StringComparison.Ordinal), path.IndexOf("/data/", StringComparison.Ordinal));
            if (at < 0)
                return Response.Error(404, "Not Found");
            string prefix = path.Substring(0, at);
            string call = path.Substring(at + 1);

            if (call == "xml/session.login")
                return Login(query["l"], query["password"]);
            if (call == "data/speedTest")
                return new Response("application/octet-stream", new byte[1024 * Math.Max(0, ParseInt(query["payload"], 0))]);

            string sid = call.StartsWith("data/file/", StringComparison.Ordinal) ? call.Split('/')[2] : query["sid"];
            if (!Touch(sid))
                return call.StartsWith("xml/", StringComparison.Ordinal) ? Xml(StatusNoSession, "") : Response.Error(403, "Forbidden");

            switch (call)
            {
                case "xml/session.keepAlive":
                    return Xml(StatusOk, "");
                case "xml/session.logout":
                    lock (_Sessions) _Sessions.Remove(sid);
                    return Xml(StatusOk, "");
                case "xml/search":
                    return Search(query);
                case "xml/stream":
                    return Stream(sid, query["mediumId"], host, prefix);
                case "xml/tv.getListings":
                    return Listings();
                case "data/image":
                    string image = FindMedia(query["mediumId"]);
                    return image != null && PhotoExts.Contains(Path.GetExtension(image).ToLowerInvariant())
                        ? FileResponse(image) : Response.Error(404, "Not Found");
            }
            if (call.StartsWith("data/file/", StringComparison.Ordinal))
            {
                string file = FindMedia(call.Split('/')[3]) ?? FindChannelFile(call.Split('/')[3]);
                return file != null ? FileResponse(file) : Response.Error(404, "Not Found");
            }
            return Response.Error(404, "Not Found");
        }

        /// <summary>
        /// The update check: status 0 and the download address when the asking version b.m.bb is
        /// older than the latest, otherwise a non-zero status and no address.
        /// </summary>
        Response UpgradeCheck(NameValueCollection query)
        {
            Version asking;
            if (!Version.TryParse(string.Format("{0}.{1}.{2}", query["b"], query["m"], query["bb"]), out asking))
                return Xml(StatusNotFound, "");
            if (asking >= LatestVersion)
                return Xml(StatusUpToDate, "");
            return Xml(StatusOk, "<upgradeurl>" + SecurityElement.Escape(DownloadUrl) + "</upgradeurl>");
        }

        Response Login(string user, string password)
        {
            if (user != _User || password != _Password)
                return Xml(StatusBadLogin, "");
            string sid = Guid.NewGuid().ToString("N");
            lock (_Sessions) _Sessions[sid] = DateTime.UtcNow;
            return Xml(StatusOk, string.Format("<session><orbSessionId>{0}</orbSessionId><maxInactiveInterval>{1}</maxInactiveInterval></session>", sid, MaxInactiveMinutes));
        }

        /// <summary>
        /// True for a session that exists and has been used within the inactive interval; using it
        /// starts the interval again.
        /// </summary>
        bool Touch(string sid)
        {
            lock (_Sessions)
            {
                DateTime last;
                if (sid == null || !_Sessions.TryGetValue(sid, out last))
                    return false;
                if (DateTime.UtcNow - last > TimeSpan.FromMinutes(MaxInactiveMinutes))
                {
                    _Sessions.Remove(sid);
                    return false;
                }
                _Sessions[sid] = DateTime.UtcNow;
                return true;
            }
        }

        Response Search(NameValueCollection query)
        {
            string q = query["q"] ?? string.Empty;
            string type = q.StartsWith("mediaType=", StringComparison.Ordinal) ? q.Substring(10) : null;
            string[] exts = type == "audio.file" ? AudioExts : type == "photo.file" ? PhotoExts : type == "video.file" ? VideoExts : null;
            if (exts == null)
                return Xml(StatusNotFound, "");
            HashSet<string> fields = new HashSet<string>((query["fields"] ?? string.Empty).Split(','));
            int count = ParseInt(query["count"], 0);

            StringBuilder items = new StringBuilder("<items>");
            int n = 0;
            foreach (string file in MediaFiles().Where(f => exts.Contains(Path.GetExtension(f).ToLowerInvariant())))
            {
                if (count > 0 && n++ >= count)
                    break;
                items.AppendFormat("<item orbMediumId=\"{0}\">", MediumId(file));
                string[] tags = exts == AudioExts ? SongTags(file) : new string[] { Path.GetFileNameWithoutExtension(file), null, null };
                if (fields.Contains("title"))
                    items.Append(Field("title", tags[0]));
                if (fields.Contains("album") && !string.IsNullOrEmpty(tags[1]))
                    items.Append(Field("album", tags[1]));
                if (fields.Contains("artist") && !string.IsNullOrEmpty(tags[2]))
                    items.Append(Field("artist", tags[2]));
                if (fields.Contains("path.directory"))
                    items.Append(Field("path.directory", Path.GetDirectoryName(file)));
                if (fields.Contains("lastModified"))
                    items.Append(Field("lastModified", File.GetLastWriteTime(file).ToString("s")));
                if (fields.Contains("width") || fields.Contains("height"))
                    items.Append(PictureSize(file));
                items.Append("</item>");
            }
            items.Append("</items>");
            return Xml(StatusOk, items.ToString());
        }

        /// <summary>
        /// A song's title, album and artist from its tag (TagLibSharp); the title falls back to the
        /// file name, and a file without a readable tag has no album or artist.
        /// </summary>
        static string[] SongTags(string file)
        {
            string[] tags = { Path.GetFileNameWithoutExtension(file), null, null };
            try
            {
                using (TagLib.File song = TagLib.File.Create(file))
                {
                    if (!string.IsNullOrEmpty(song.Tag.Title))
                        tags[0] = song.Tag.Title;
                    tags[1] = song.Tag.Album;
                    tags[2] = song.Tag.FirstPerformer;
                }
            }
            catch (TagLib.UnsupportedFormatException)
            {
            }
            catch (TagLib.CorruptFileException)
            {
            }
            return tags;
        }

        static string PictureSize(string file)
        {
            try
            {
                using (FileStream stream = File.OpenRead(file))
                using (System.Drawing.Image image = System.Drawing.Image.FromStream(stream, false, false))
                {
                    return Field("width", image.Width.ToString()) + Field("height", image.Height.ToString());
                }
            }
            catch (Exception)
            {
                // A picture this machine cannot read is listed without its size.
                return string.Empty;
            }
        }

        Response Stream(string sid, string mediumId, string host, string prefix)
        {
            if (FindMedia(mediumId) == null && FindChannelFile(mediumId) == null)
                return Xml(StatusNotFound, "");
            return Xml(StatusOk, string.Format("<stream url=\"http://{0}{1}/data/file/{2}/{3}\"/>", SecurityElement.Escape(host), prefix, sid, mediumId));
        }

        /// <summary>
        /// The guide is the file Channels.txt in the media folder, one channel a line:
        /// id|name|title now|description|media file to stream (relative to the folder).
        /// </summary>
        Response Listings()
        {
            StringBuilder channels = new StringBuilder("<channels>");
            foreach (string[] channel in Channels())
            {
                channels.AppendFormat("<channel orbMediumId=\"{0}\" title=\"{1}\"><listing>{2}{3}</listing></channel>",
                    SecurityElement.Escape(channel[0]), SecurityElement.Escape(channel[1]),
                    "<title>" + SecurityElement.Escape(channel[2]) + "</title>",
                    "<description>" + SecurityElement.Escape(channel[3]) + "</description>");
            }
            channels.Append("</channels>");
            return Xml(StatusOk, channels.ToString());
        }

        IEnumerable<string[]> Channels()
        {
            string path = Path.Combine(_Folder, "Channels.txt");
            if (!File.Exists(path))
                yield break;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('|');
                if (parts.Length >= 5)
                    yield return parts.Select(p => p.Trim()).ToArray();
            }
        }

        string FindChannelFile(string id)
        {
            string[] channel = Channels().FirstOrDefault(c => c[0] == id);
            return channel == null ? null : Path.Combine(_Folder, channel[4]);
        }

        IEnumerable<string> MediaFiles()
        {
            return Directory.GetFiles(_Folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal);
        }

        string FindMedia(string mediumId)
        {
            return mediumId == null ? null : MediaFiles().FirstOrDefault(f => MediumId(f) == mediumId);
        }

        /// <summary>
        /// A file's id is made from its path in the folder, so it stays the same between runs.
        /// </summary>
        string MediumId(string file)
        {
            using (SHA1 sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(file.Substring(_Folder.Length)));
                return BitConverter.ToString(hash, 0, 8).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        static string Field(string name, string value)
        {
            return string.Format("<field name=\"{0}\">{1}</field>", name, SecurityElement.Escape(value));
        }

        static Response Xml(int status, string body)
        {
            string xml = string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><orb><status code=\"{0}\"/>{1}</orb>", status, body);
            return new Response("text/xml; charset=utf-8", Encoding.UTF8.GetBytes(xml));
        }

        static Response FileResponse(string file)
        {
            return new Response(MimeMapping.GetMimeMapping(file), File.ReadAllBytes(file));
        }

        static int ParseInt(string value, int fallback)
        {
            int result;
            return int.TryParse(value, out result) ? result : fallback;
        }
    }

    class Response
    {
        readonly int _Code;
        readonly string _Reason, _ContentType;
        readonly byte[] _Body;

        public Response(string contentType, byte[] body) : this(200, "OK", contentType, body)
        {
        }

        Response(int code, string reason, string contentType, byte[] body)
        {
            _Code = code;
            _Reason = reason;
            _ContentType = contentType;
            _Body = body;
        }

        public static Response Error(int code, string reason)
        {
            return new Response(code, reason, "text/plain", Encoding.ASCII.GetBytes(reason));
        }

        public void WriteTo(Stream stream)
        {
            byte[] head = Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\nConnection: close\r\n\r\n",
                _Code, _Reason, _ContentType, _Body.Length));
            stream.Write(head, 0, head.Length);
            stream.Write(_Body, 0, _Body.Length);
        }
    }
}
