// Stand-in for the maker's web services (update version file and installer, usage metric,
// registration, error reports): an HTTP server on 127.0.0.1 that answers GET with the files of
// a folder (a missing file is 404, unless the request carries a query, as a metric does) and
// records every request (method, address, body) in "requests.log" in that folder. It also takes
// requests sent to it as a proxy (the whole address in the request line).
// Start: mono GartelixWebServices.exe <folder> <port>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Gartelix.WebServices
{
    public class LoopbackWebServer : IDisposable
    {
        private TcpListener mListener;
        private string mRoot;

        public LoopbackWebServer(string root, int port)
        {
            mRoot = root;
            mListener = new TcpListener(IPAddress.Loopback, port);
            mListener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string RequestLog
        {
            get { return Path.Combine(mRoot, "requests.log"); }
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = mListener.AcceptTcpClient();
                }
                catch
                {
                    return;
                }
                try
                {
                    using (client)
                    {
                        Answer(client.GetStream());
                    }
                }
                catch (Exception)
                {
                    // the client went away (a cancelled download) or sent no request
                }
            }
        }

        /// <summary>One HTTP/1.1 request, answered with Connection: close.</summary>
        private void Answer(NetworkStream stream)
        {
            string[] request = ReadLine(stream).Split(' ');
            int length = 0;
            bool expectContinue = false;
            for (string header = ReadLine(stream); header.Length > 0; header = ReadLine(stream))
            {
                if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                {
                    length = int.Parse(header.Substring(15).Trim());
                }
                expectContinue |= header.StartsWith("Expect: 100-continue", StringComparison.OrdinalIgnoreCase);
            }
            if (expectContinue)
            {
                Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
            }
            byte[] body = new byte[length];
            for (int n = 0, got = 0; got < length && (n = stream.Read(body, got, length - got)) > 0; got += n)
            {
            }
            // a request through a proxy names the whole address; the others only the path
            Uri url = new Uri(new Uri("http://127.0.0.1/"), request[1]);
            lock (this)
            {
                File.AppendAllText(RequestLog, request[0] + " " + url.PathAndQuery + " " + Encoding.UTF8.GetString(body) + Environment.NewLine);
            }
            string file = Path.Combine(mRoot, url.AbsolutePath.TrimStart('/'));
            byte[] data = new byte[0];
            string status = "200 OK";
            if (request[0] == "GET" && File.Exists(file))
            {
                data = File.ReadAllBytes(file);
            }
            else if (request[0] == "GET" && url.Query.Length == 0)
            {
                status = "404 Not Found";
            }
            Write(stream, "HTTP/1.1 " + status + "\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(data, 0, data.Length);
        }

        private static string ReadLine(NetworkStream stream)
        {
            StringBuilder line = new StringBuilder();
            for (int c = stream.ReadByte(); c >= 0 && c != '\n'; c = stream.ReadByte())
            {
                if (c != '\r')
                {
                    line.Append((char)c);
                }
            }
            return line.ToString();
        }

        private static void Write(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            mListener.Stop();
        }

        static void Main(string[] args)
        {
            using (new LoopbackWebServer(Path.GetFullPath(args[0]), int.Parse(args[1])))
            {
                Console.WriteLine("Serving " + args[0] + " on 127.0.0.1:" + args[1] + "; Ctrl+C stops.");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
