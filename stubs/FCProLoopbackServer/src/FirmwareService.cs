// Stand-in for the firmware catalog service (not the real service). The catalog is built from the data folder:
// each package file (e.g. X.fwp) with a side file X.fwp.json holding its package information ("Family" and the
// fields the program's package-info readers take). Packages marked "PreRelease": true are listed only when the
// request says acceptPreReleaseUpdates=true. RemotePath points back at this server; SizeMB is the file's size and
// IsFactoryResetPackage is true for a .frp file.
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace FCProLoopbackServer
{
    public class FirmwareService
    {
        private readonly string _dataDir;

        public FirmwareService(string dataDir)
        {
            _dataDir = dataDir;
        }

        public bool TryHandle(HttpListenerContext ctx, string path)
        {
            if (path == "/firmwaresvc/v2/catalog")
            {
                var query = ctx.Request.QueryString;
                if (string.IsNullOrEmpty(query["appName"]) || string.IsNullOrEmpty(query["appVersion"]))
                {
                    LoopbackServer.Reply(ctx, 400, "application/json", new JObject { ["responseCode"] = "BAD_REQUEST" }.ToString());
                    return true;
                }
                bool preRelease = string.Equals(query["acceptPreReleaseUpdates"], "true", StringComparison.OrdinalIgnoreCase);
                string baseUrl = "http://" + ctx.Request.Url.Authority + "/firmware/";
                var packages = new JObject();
                if (Directory.Exists(_dataDir))
                {
                    foreach (string infoFile in Directory.GetFiles(_dataDir, "*.json").OrderBy(f => f))
                    {
                        var info = JObject.Parse(File.ReadAllText(infoFile));
                        string packageFile = Path.GetFileNameWithoutExtension(infoFile);
                        if (!File.Exists(Path.Combine(_dataDir, packageFile)) || (info["PreRelease"]?.Value<bool>() == true && !preRelease))
                            continue;
                        info["RemotePath"] = baseUrl + Uri.EscapeDataString(packageFile);
                        info["SizeMB"] = new FileInfo(Path.Combine(_dataDir, packageFile)).Length / (1024.0 * 1024.0);
                        info["IsFactoryResetPackage"] = packageFile.EndsWith(".frp", StringComparison.OrdinalIgnoreCase);
                        string family = (string)info["Family"];
                        if (packages[family] == null)
                            packages[family] = new JArray();
                        ((JArray)packages[family]).Add(info);
                    }
                }
                var result = new JObject { ["SchemaVersion"] = 2, ["Packages"] = packages };
                LoopbackServer.Reply(ctx, 200, "application/json", new JObject { ["responseCode"] = "OK", ["result"] = result }.ToString());
                return true;
            }
            if (path.StartsWith("/firmware/"))
            {
                string file = Path.Combine(_dataDir, Path.GetFileName(Uri.UnescapeDataString(path.Substring("/firmware/".Length))));
                if (File.Exists(file) && !file.EndsWith(".json"))
                    LoopbackServer.Reply(ctx, 200, "application/octet-stream", File.ReadAllBytes(file));
                else
                    LoopbackServer.Reply(ctx, 404, "text/plain", "not found");
                return true;
            }
            return false;
        }
    }
}
