// Stand-in for the product's web server, which can't be had here: it answers the pages that the
// toolbar's Kernel asks for, from the data files beside it, read at each request.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace SiteWatcher.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8931/";
            Start(prefix);
            Console.WriteLine("Stand-in server listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Listens on the prefix and answers on a background thread.</summary>
        public static HttpListener Start(string prefix)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();
            return listener;
        }

        private static void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                string answer = Answer(context.Request);
                context.Response.StatusCode = answer == null ? 404 : 200;
                byte[] body = Encoding.UTF8.GetBytes(answer ?? "");
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private static string Answer(HttpListenerRequest request)
        {
            switch (request.Url.AbsolutePath.TrimStart('/'))
            {
                case "LatestVersion.aspx": return DataFile("LatestVersion.txt");
                case "AutoProtectedDataBase.aspx": return DataFile("AutoProtectedDataBase.xml");
                case "ReportPhishing.aspx": return Log("reports.log", request.QueryString["url"]);
                case "SearchLog.aspx": return Log("searches.log", request.QueryString["q"]);
                // A licence server's stand-in refuses every licence.
                case "CheckLicense.aspx": return "invalid";
                default: return null;
            }
        }

        /// <summary>The data file beside the program, less its comment lines (those starting with #).</summary>
        private static string DataFile(string name)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
            return string.Join("\n", File.ReadAllLines(path).Where(line => !line.StartsWith("#")));
        }

        private static string Log(string file, string value)
        {
            lock (typeof(Program))
            {
                File.AppendAllText(file, DateTime.Now.ToString("s") + "\t" + value + Environment.NewLine);
            }
            return "OK";
        }
    }
}
