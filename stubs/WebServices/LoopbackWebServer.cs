// Stand-in for the maker's web services (update version file and installer, usage metric,
// registration, error reports): an HTTP server on 127.0.0.1 that answers GET with the files of
// a folder (a missing file is 404, unless the request carries a query, as a metric does) and
// records every request (method, address, body) in "requests.log" in that folder.
// Start: mono GartelixWebServices.exe <folder> <port>
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Gartelix.WebServices
{
    public class LoopbackWebServer : IDisposable
    {
        private HttpListener mListener = new HttpListener();
        private string mRoot;

        public LoopbackWebServer(string root, int port)
        {
            mRoot = root;
            mListener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            mListener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string RequestLog
        {
            get { return Path.Combine(mRoot, "requests.log"); }
        }

        private void Serve()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = mListener.GetContext();
                }
                catch
                {
                    return;
                }
                try
                {
                    Answer(ctx);
                }
                catch (IOException)
                {
                    // the client went away (a cancelled download)
                }
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
            lock (this)
            {
                File.AppendAllText(RequestLog, ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " " + body + Environment.NewLine);
            }
            string file = Path.Combine(mRoot, ctx.Request.Url.AbsolutePath.TrimStart('/'));
            if (ctx.Request.HttpMethod == "GET" && File.Exists(file))
            {
                byte[] data = File.ReadAllBytes(file);
                ctx.Response.ContentLength64 = data.Length;
                ctx.Response.OutputStream.Write(data, 0, data.Length);
            }
            else if (ctx.Request.HttpMethod == "GET" && ctx.Request.Url.Query.Length == 0)
            {
                ctx.Response.StatusCode = 404;
            }
            ctx.Response.Close();
        }

        public void Dispose()
        {
            mListener.Close();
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
