// Stand-in for the cloud services of FiberChekPRO (not the real services): serves on http://127.0.0.1:<port>/
//   /api/v1/..., /oauth/...            StrataSync v2 (see StrataSyncService)
//   /firmwaresvc/v2/catalog, /firmware/ firmware catalog and package files (see FirmwareService)
//   /maps/api/geocode/json, /cmdline    reverse geocoding and quote requests (see MapsAndQuoteService)
// Usage: FCProLoopbackServer.exe [port] [dataDir]   (defaults 8765 and ./LoopbackData)
// Point the program at it in UserConfig.ini: FirmwareServiceBaseUrl=http://127.0.0.1:8765/,
// GeocodeServiceBaseUrl=http://127.0.0.1:8765/maps/, QuoteServiceUrl=http://127.0.0.1:8765/cmdline?cmd=request-ss-quote,
// and the StrataSync server setting (Custom) to http://127.0.0.1:8765.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace FCProLoopbackServer
{
    public class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;
        private readonly StrataSyncService _strataSync;
        private readonly FirmwareService _firmware;
        private readonly MapsAndQuoteService _mapsAndQuote = new MapsAndQuoteService();

        public LoopbackServer(int port, string dataDir)
        {
            Port = port;
            Directory.CreateDirectory(dataDir);
            _strataSync = new StrataSyncService(Path.Combine(dataDir, "StrataSync"));
            _firmware = new FirmwareService(Path.Combine(dataDir, "Firmware"));
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "LoopbackServer" };
            _thread.Start();
        }

        public int Port { get; private set; }

        public StrataSyncService StrataSync { get { return _strataSync; } }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            try
            {
                string path = ctx.Request.Url.AbsolutePath;
                bool handled = _strataSync.TryHandle(ctx, path) || _firmware.TryHandle(ctx, path) || _mapsAndQuote.TryHandle(ctx, path);
                if (!handled)
                    Reply(ctx, 404, "text/plain", "not found");
            }
            catch (Exception ex)
            {
                try { Reply(ctx, 500, "text/plain", ex.Message); } catch (Exception) { }
            }
        }

        public static void Reply(HttpListenerContext ctx, int status, string contentType, string body)
        {
            Reply(ctx, status, contentType, Encoding.UTF8.GetBytes(body ?? ""));
        }

        public static void Reply(HttpListenerContext ctx, int status, string contentType, byte[] body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = body.Length;
            if (ctx.Request.HttpMethod != "HEAD")
                ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        public static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                return reader.ReadToEnd();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            string dataDir = args.Length > 1 ? args[1] : Path.Combine(Environment.CurrentDirectory, "LoopbackData");
            using (new LoopbackServer(port, dataDir))
            {
                Console.WriteLine("FCProLoopbackServer listening on http://127.0.0.1:{0}/ (data in {1}); press Enter to stop.", port, dataDir);
                Console.ReadLine();
            }
            return 0;
        }
    }
}
