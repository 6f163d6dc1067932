// Stand-in for the studio's web servers (the banner server and the for-parents data server): a small HTTP server on
// 127.0.0.1 that serves the files under www/ by path, for GET and POST alike, and records every POST body. It answers
// proxy-form requests too ("GET http://host/path"), so pointing the HTTP proxy at it sends the game's fixed host names here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace StudioServer
{
    public sealed class Server : IDisposable
    {
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        readonly string _root;

        /// <summary>Every POST received: its path and its body.</summary>
        public readonly List<KeyValuePair<string, string>> Posts = new List<KeyValuePair<string, string>>();
        public int Port { get; }
        /// <summary>The address to use as the HTTP proxy.</summary>
        public string ProxyAddress => "http://127.0.0.1:" + Port;

        public Server(string root = null)
        {
            _root = root ?? Path.Combine(AppContext.BaseDirectory, "www");
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
        }

        async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        async Task Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var head = new StringBuilder();
                while (!head.ToString().EndsWith("\r\n\r\n"))
                {
                    int b = stream.ReadByte();
                    if (b < 0) return;
                    head.Append((char)b);
                }
                var lines = head.ToString().Split("\r\n");
                var request = lines[0].Split(' ');
                string method = request[0], target = request[1];
                int length = 0;
                foreach (var line in lines)
                    if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(line.Substring(15).Trim());
                var body = new byte[length];
                for (int read = 0; read < length;)
                {
                    int n = await stream.ReadAsync(body, read, length - read);
                    if (n <= 0) break;
                    read += n;
                }
                string path = Uri.TryCreate(target, UriKind.Absolute, out var uri) ? uri.AbsolutePath : target.Split('?')[0];
                if (method == "POST") lock (Posts) Posts.Add(new KeyValuePair<string, string>(path, Encoding.UTF8.GetString(body)));

                string file = Path.GetFullPath(Path.Combine(_root, Uri.UnescapeDataString(path).TrimStart('/')));
                bool found = file.StartsWith(Path.GetFullPath(_root)) && File.Exists(file);
                byte[] content = found ? File.ReadAllBytes(file) : Encoding.UTF8.GetBytes("Not Found");
                string status = found ? "200 OK" : "404 Not Found";
                var header = Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Length: {content.Length}\r\nConnection: close\r\n\r\n");
                await stream.WriteAsync(header, 0, header.Length);
                await stream.WriteAsync(content, 0, content.Length);
            }
        }

        public void Dispose() => _listener.Stop();
    }
}
