/*
 * Sends StrataSync requests through one shared RestClient. Each public method builds a
 * RestRequest, usually through NewRequest, which adds the API path prefix and the bearer header.
 * It then runs the request through Execute and returns the HTTP status, the transport status and
 * the body as an SSRestResponse. Execute<T> also fills SingleResult from the body, but only on a
 * 2xx answer with content, and leaves it null when the JSON does not fit. The client is built
 * lazily from StrataSyncConfig.BaseUrl or rebuilt by Configure, both under _Lock, so a BaseUrl
 * change takes effect only after Configure is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace EVTARA.FIT.Zalronex
{
    /// <summary>
    /// Client of the StrataSync REST API (v1 path) at <see cref="StrataSyncConfig.BaseUrl"/>.
    /// Every call sends the access token as a bearer token. Routes: GET ping, POST /oauth/token,
    /// GET and POST logout under users/me, GET/POST/PUT assets, POST assets/{id}/artifacts.
    /// </summary>
    public static class StrataSyncAPI
    {
        /// <summary>
        /// Null until the first request or until Configure runs; it is read and replaced only under
        /// _Lock.
        /// </summary>
        private static RestClient _Client;
        private static readonly object _Lock = new object();

        /// <summary>
        /// Applies the current <see cref="StrataSyncConfig"/>; later calls go to its BaseUrl.
        /// </summary>
        public static void Configure()
        {
            lock (_Lock)
            {
                // A trailing '/' is trimmed from BaseUrl before the client is built, so a base
                // ending in a slash is stored without it.
                _Client = new RestClient(StrataSyncConfig.BaseUrl.TrimEnd('/'));
            }
        }

        private static RestClient Client
        {
            get
            {
                // The lock keeps lazy creation and a concurrent Configure from racing, so callers
                // get one client. The returned client is then used outside the lock.
                lock (_Lock)
                {
                    if (_Client == null)
                        _Client = new RestClient(StrataSyncConfig.BaseUrl.TrimEnd('/'));
                    return _Client;
                }
            }
        }

        public static bool IsOK(this HttpStatusCode statusCode)
        {
            // Any 2xx counts as success: 204 passes, while 302 and 404 fail.
            return (int)statusCode >= 200 && (int)statusCode < 300;
        }

        public static bool IsNotOK(this HttpStatusCode statusCode)
        {
            return !IsOK(statusCode);
        }

        /// <summary>
        /// Probes the server; the status is OK when it answered within the timeout (milliseconds).
        /// </summary>
        public static SSRestResponse ValidateServerConnection(int timeout)
        {
            var request = new RestRequest(Constants.APIPath + "ping", Method.GET);
            // The timeout applies to this request only; for example, 3000 waits at most three
            // seconds for the ping.
            request.Timeout = timeout;
            return Execute(request);
        }

        public static bool ValidateAccessToken(string accessToken)
        {
            // A null or empty token returns false without any network call.
            if (string.IsNullOrEmpty(accessToken))
                return false;
            // The token counts as valid only when users/me answers 2xx, so any other answer,
            // including one from an unreachable server, yields false.
            return GetLoggedInUser(accessToken).StatusCode.IsOK();
        }

        /// <summary>
        /// Logs in with a user name and password; returns the access token, or null when refused
        /// or unreachable.
        /// </summary>
        public static string SilentLogin(string userName, string password)
        {
            // The token route carries neither the API path prefix nor a bearer header, so it is
            // built directly rather than through NewRequest. Its parameters go as form fields of
            // the POST.
            var request = new RestRequest("/oauth/token", Method.POST);
            request.AddParameter("grant_type", "password");
            // Null credentials and config values are sent as empty strings instead of being left
            // out.
            request.AddParameter("username", userName ?? "");
            request.AddParameter("password", password ?? "");
            request.AddParameter("client_id", StrataSyncConfig.ClientID ?? "");
            request.AddParameter("client_secret", StrataSyncConfig.ClientSecret ?? "");
            var response = Execute(request);
            if (response.StatusCode.IsNotOK() || string.IsNullOrEmpty(response.Content))
                return null;
            try
            {
                // A JSON body without access_token yields null; a body that is not valid JSON is
                // caught below.
                return (string)JObject.Parse(response.Content)["access_token"];
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static SSRestResponse<TechnicianInfo> GetLoggedInUser(string accessToken)
        {
            return Execute<TechnicianInfo>(NewRequest(accessToken, "users/me", Method.GET));
        }

        public static SSRestResponse LogoutUser(string accessToken)
        {
            return Execute(NewRequest(accessToken, "users/me/logout", Method.POST));
        }

        /// <summary>
        /// The asset with the given unique ID; SingleResult is null when the server has none.
        /// </summary>
        public static SSRestResponse<AssetResponse> GetAsset(string accessToken, string uniqueId)
        {
            // Queries by uniqueId and reads the answer as a list. The first entry is taken, so an
            // empty list gives a null SingleResult while the status still shows success.
            var request = NewRequest(accessToken, "assets", Method.GET);
            request.AddParameter("uniqueId", uniqueId, ParameterType.QueryString);
            var listResponse = Execute<List<AssetResponse>>(request);
            return new SSRestResponse<AssetResponse>
            {
                StatusCode = listResponse.StatusCode,
                ResponseStatus = listResponse.ResponseStatus,
                Content = listResponse.Content,
                SingleResult = listResponse.SingleResult == null ? null : listResponse.SingleResult.FirstOrDefault()
            };
        }

        public static SSRestResponse<AssetResponse> AddAsset(string accessToken, AssetInfo assetInfo)
        {
            var request = NewRequest(accessToken, "assets", Method.POST);
            AddJsonBody(request, assetInfo);
            return Execute<AssetResponse>(request);
        }

        public static SSRestResponse<AssetResponse> UpdateAsset(string accessToken, AssetInfo assetInfo, long assetId)
        {
            // The asset to replace is chosen by the server ID in the path, not by any field of
            // assetInfo.
            var request = NewRequest(accessToken, "assets/" + assetId, Method.PUT);
            AddJsonBody(request, assetInfo);
            return Execute<AssetResponse>(request);
        }

        /// <summary>
        /// Uploads one file to the asset as a multipart form: field "metadata" (JSON) and field
        /// "file".
        /// </summary>
        public static SSRestResponse UploadSingleArtifact(string accessToken, long assetId, ArtifactMetadata metadata, string filePath)
        {
            var request = NewRequest(accessToken, "assets/" + assetId + "/artifacts", Method.POST);
            // Multipart is forced so that the metadata string and the file travel as separate form
            // parts.
            request.AlwaysMultipartFormData = true;
            request.AddParameter("metadata", JsonConvert.SerializeObject(metadata, JsonSettings.Default));
            // The file part is labelled with the MIME type given in the metadata.
            request.AddFile("file", filePath, metadata.MimeType);
            return Execute(request);
        }

        private static RestRequest NewRequest(string accessToken, string resource, Method method)
        {
            // The resource is appended straight after Constants.APIPath, so callers pass it
            // without a leading slash, as in "users/me".
            var request = new RestRequest(Constants.APIPath + resource, method);
            request.AddHeader("Authorization", "Bearer " + accessToken);
            return request;
        }

        private static void AddJsonBody(RestRequest request, object body)
        {
            // Naming the parameter after the content type with ParameterType.RequestBody makes
            // RestSharp send the serialized JSON as the raw body with that content type.
            request.AddParameter("application/json", JsonConvert.SerializeObject(body, JsonSettings.Default), ParameterType.RequestBody);
        }

        private static SSRestResponse Execute(RestRequest request)
        {
            IRestResponse response = Client.Execute(request);
            return new SSRestResponse { StatusCode = response.StatusCode, ResponseStatus = response.ResponseStatus, Content = response.Content };
        }

        private static SSRestResponse<T> Execute<T>(RestRequest request) where T : class
        {
            IRestResponse response = Client.Execute(request);
            var result = new SSRestResponse<T> { StatusCode = response.StatusCode, ResponseStatus = response.ResponseStatus, Content = response.Content };
            // Only 2xx answers with content are deserialized; an error body stays in Content
            // alone.
            if (response.StatusCode.IsOK() && !string.IsNullOrEmpty(response.Content))
            {
                try
                {
                    // A JSON error is swallowed below, leaving SingleResult null while StatusCode
                    // still reports success, so callers must check both.
                    result.SingleResult = JsonConvert.DeserializeObject<T>(response.Content, JsonSettings.Default);
                }
                catch (JsonException)
                {
                }
            }
            return result;
        }
    }
}
