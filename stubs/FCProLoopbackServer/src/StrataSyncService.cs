// Stand-in for the StrataSync v2 REST service (not the real service). Sign-in accepts any non-empty user name and
// password and issues a new token; assets live in memory; uploaded artifacts are written below the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FCProLoopbackServer
{
    public class StrataSyncService
    {
        private const string Api = "/api/v1/";
        private readonly object _lock = new object();
        private readonly string _dataDir;
        private readonly Dictionary<string, JObject> _usersByToken = new Dictionary<string, JObject>();
        private readonly List<JObject> _assets = new List<JObject>();
        private long _nextAssetId = 1;

        public StrataSyncService(string dataDir)
        {
            _dataDir = dataDir;
        }

        /// <summary>
        /// New assets go to the holding bin while this is set.
        /// </summary>
        public bool NewAssetsInHoldingBin { get; set; }

        public bool TryHandle(HttpListenerContext ctx, string path)
        {
            var request = ctx.Request;
            if (path == "/oauth/token" && request.HttpMethod == "POST")
            {
                var form = HttpUtility.ParseQueryString(LoopbackServer.ReadBody(request));
                string token = SignIn(form["username"]);
                if (token == null || string.IsNullOrEmpty(form["password"]))
                    LoopbackServer.Reply(ctx, 401, "application/json", "{\"error\":\"invalid_grant\"}");
                else
                    LoopbackServer.Reply(ctx, 200, "application/json", new JObject { ["access_token"] = token, ["token_type"] = "bearer" }.ToString());
                return true;
            }
            if (path == "/oauth/authorize")
            {
                // Browser sign-in: hands a token for a default user straight to the redirect address.
                string token = SignIn("user");
                ctx.Response.Redirect(request.QueryString["redirect_uri"] + "#access_token=" + token + "&token_type=bearer&state=" + request.QueryString["state"]);
                ctx.Response.Close();
                return true;
            }
            if (!path.StartsWith(Api))
                return false;

            string resource = path.Substring(Api.Length).TrimEnd('/');
            if (resource == "ping")
            {
                LoopbackServer.Reply(ctx, 200, "application/json", "{}");
                return true;
            }

            string auth = request.Headers["Authorization"] ?? "";
            JObject user;
            lock (_lock)
                _usersByToken.TryGetValue(auth.StartsWith("Bearer ") ? auth.Substring(7) : "", out user);
            if (user == null)
            {
                LoopbackServer.Reply(ctx, 401, "application/json", "{\"error\":\"invalid_token\"}");
                return true;
            }

            string[] parts = resource.Split('/');
            lock (_lock)
            {
                if (resource == "users/me" && request.HttpMethod == "GET")
                    LoopbackServer.Reply(ctx, 200, "application/json", user.ToString());
                else if (resource == "users/me/logout" && request.HttpMethod == "POST")
                {
                    _usersByToken.Remove(auth.Substring(7));
                    LoopbackServer.Reply(ctx, 200, "application/json", "{}");
                }
                else if (resource == "assets" && request.HttpMethod == "GET")
                {
                    string uniqueId = request.QueryString["uniqueId"];
                    var found = new JArray(_assets.Where(a => (string)a["uniqueId"] == uniqueId));
                    LoopbackServer.Reply(ctx, 200, "application/json", found.ToString());
                }
                else if (resource == "assets" && request.HttpMethod == "POST")
                {
                    var asset = JObject.Parse(LoopbackServer.ReadBody(request));
                    if (string.IsNullOrEmpty((string)asset["uniqueId"]) || _assets.Any(a => (string)a["uniqueId"] == (string)asset["uniqueId"]))
                    {
                        LoopbackServer.Reply(ctx, 409, "application/json", "{\"error\":\"uniqueId missing or taken\"}");
                        return true;
                    }
                    asset["id"] = _nextAssetId++;
                    asset["inHoldingBin"] = NewAssetsInHoldingBin;
                    _assets.Add(asset);
                    LoopbackServer.Reply(ctx, 200, "application/json", asset.ToString());
                }
                else if (parts.Length == 2 && parts[0] == "assets" && request.HttpMethod == "PUT")
                {
                    JObject asset = FindAsset(parts[1]);
                    if (asset == null)
                    {
                        LoopbackServer.Reply(ctx, 404, "application/json", "{\"error\":\"no such asset\"}");
                        return true;
                    }
                    foreach (var prop in JObject.Parse(LoopbackServer.ReadBody(request)).Properties())
                        if (prop.Name != "id" && prop.Name != "inHoldingBin")
                            asset[prop.Name] = prop.Value;
                    LoopbackServer.Reply(ctx, 200, "application/json", asset.ToString());
                }
                else if (parts.Length == 3 && parts[0] == "assets" && parts[2] == "artifacts" && request.HttpMethod == "POST")
                    UploadArtifact(ctx, FindAsset(parts[1]));
                else
                    LoopbackServer.Reply(ctx, 404, "text/plain", "not found");
            }
            return true;
        }

        /// <summary>
        /// The artifacts uploaded to the asset with the given unique ID: file name to metadata.
        /// </summary>
        public IDictionary<string, JObject> GetArtifacts(string uniqueId)
        {
            lock (_lock)
            {
                var asset = _assets.FirstOrDefault(a => (string)a["uniqueId"] == uniqueId);
                var result = new Dictionary<string, JObject>();
                string dir = asset == null ? null : Path.Combine(_dataDir, "assets", (string)asset["id"]);
                if (dir != null && Directory.Exists(dir))
                    foreach (string metaFile in Directory.GetFiles(dir, "*.meta.json"))
                        result[Path.GetFileName(metaFile).Replace(".meta.json", "")] = JObject.Parse(File.ReadAllText(metaFile));
                return result;
            }
        }

        private string SignIn(string userName)
        {
            if (string.IsNullOrEmpty(userName))
                return null;
            string login = userName.Split('@')[0];
            string[] names = login.Split('.');
            var user = new JObject
            {
                ["loginName"] = userName,
                ["techId"] = login,
                ["accountId"] = userName.Contains("@") ? userName.Substring(userName.IndexOf('@') + 1) : "",
                ["firstName"] = names[0],
                ["lastName"] = names.Length > 1 ? names[names.Length - 1] : ""
            };
            string token = Guid.NewGuid().ToString("N");
            lock (_lock)
                _usersByToken[token] = user;
            return token;
        }

        private JObject FindAsset(string id)
        {
            long assetId;
            return long.TryParse(id, out assetId) ? _assets.FirstOrDefault(a => (long)a["id"] == assetId) : null;
        }

        private void UploadArtifact(HttpListenerContext ctx, JObject asset)
        {
            if (asset == null)
            {
                LoopbackServer.Reply(ctx, 404, "application/json", "{\"error\":\"no such asset\"}");
                return;
            }
            var fields = Multipart.Parse(ctx.Request);
            Multipart.Part metaPart, filePart;
            if (!fields.TryGetValue("metadata", out metaPart) || !fields.TryGetValue("file", out filePart))
            {
                LoopbackServer.Reply(ctx, 400, "application/json", "{\"error\":\"metadata and file are required\"}");
                return;
            }
            var meta = JObject.Parse(Encoding.UTF8.GetString(metaPart.Data));
            string name = Path.GetFileName((string)meta["name"] ?? filePart.FileName);
            string dir = Path.Combine(_dataDir, "assets", (string)asset["id"]);
            Directory.CreateDirectory(dir);
            string target = Path.Combine(dir, name);
            if (File.Exists(target) && meta["overwrite"]?.Value<bool>() != true)
            {
                LoopbackServer.Reply(ctx, 409, "application/json", "{\"error\":\"artifact exists\"}");
                return;
            }
            File.WriteAllBytes(target, filePart.Data);
            meta["size"] = filePart.Data.Length;
            File.WriteAllText(target + ".meta.json", meta.ToString(Formatting.Indented));
            LoopbackServer.Reply(ctx, 200, "application/json", meta.ToString());
        }
    }
}
