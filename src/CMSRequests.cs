/*
 * Talks to a JSON REST backend for venues, audio and video templates, videos, device registration,
 * app versions and deletion tokens. Each public endpoint method builds a RestRequest, appends a
 * path to baseUrl and hands the request to ExecuteGet or ExecutePost. Those send it
 * asynchronously, report failures through the OnError event and pass the deserialized data
 * dictionary to a Parse method. The Parse method turns the dictionary into the nested DTO classes
 * before the caller's callback runs. Pending request handles are kept in asyncRequests under a
 * lock so that CancelAllCurrentRequests can abort them. Parse methods return null for a null
 * dictionary, so a response whose body cannot be read as an envelope reaches callers as null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RestSharp;
using Newtonsoft.Json;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using System.IO;
using RestSharp.Deserializers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

public class CMSRequests
{
    /// <summary>
    /// Read once when the type initializes; the CMS_URL environment variable overrides the built-in
    /// default. Paths are appended with no separator, so the value must end with a slash: a base of
    /// host/api/ plus venues?page=-1 gives host/api/venues?page=-1.
    /// </summary>
    static readonly string baseUrl = Environment.GetEnvironmentVariable("CMS_URL") ?? "https://backend.example/";

    /// <summary>
    /// Handles of requests still in flight. Every access locks the list, because completion
    /// callbacks remove their own entries.
    /// </summary>
    private List<RestRequestAsyncHandle> asyncRequests = new List<RestRequestAsyncHandle>();

    /// <summary>
    /// Raised with a transport error message, the server's message field or the HTTP status
    /// description, depending on where the request failed.
    /// </summary>
    public event Action<string> OnError;

    public void CancelAllCurrentRequests()
    {
        lock (asyncRequests)
        {
            for (int i = 0; i < asyncRequests.Count; i++)
            {
                RestRequestAsyncHandle handle = asyncRequests[i];
                // Aborts each pending request. The list is emptied afterwards, so later
                // completions find nothing to remove.
                handle.Abort();
            }

            asyncRequests.Clear();
        }
    }

    // End points

    public void GetAddressList(Action<List<AddressJSON>> onComplete)
    {
        RestRequest request = new RestRequest();
        string endpoint = baseUrl + "venues?page=-1";

        ExecuteGet(request, endpoint, (response) =>
        {
            onComplete(ParseAddressList(response));
        });
    }

    public void GetAudioList(Action<List<MusicJSON>> onComplete)
    {
        RestRequest request = new RestRequest();
        string endpoint = baseUrl + "audiotemplates/?page=-1&v=13&ze=13";

        ExecuteGet(request, endpoint, (response) =>
        {
            onComplete(ParseAudioList(response));
        });
    }

    public void GetTemplateList(Action<List<TemplateJSON>> onComplete)
    {
        RestRequest request = new RestRequest();
        string endpoint = baseUrl + "videotemplates/?page=-1&v=13&ze=13";

        ExecuteGet(request, endpoint, (response) =>
        {
            onComplete(ParseTemplateList(response));
        });
    }

    public void GetHotVideos(Action<List<VideoJSON>> onComplete)
    {
        RestRequest request = new RestRequest();
        string endpoint = baseUrl + "videos/?hot=true";

        ExecuteGet(request, endpoint, (response) =>
        {
            onComplete(ParseVideoList(response));
        });
    }

    public void GetVideoByID(string id, Action<VideoJSON> onComplete)
    {
        RestRequest request = new RestRequest();
        string endpoint = baseUrl + string.Format("videos/{0}", id);

        ExecuteGet(request, endpoint, (response) =>
        {
            onComplete(ParseVideo(response));
        });
    }

    public void GetUserToken(string deviceID, Action<string> onComplete)
    {
        RestRequest request = new RestRequest();
        string endpoint = baseUrl + "devices/";

        // The device identifier is sent as deviceToken, and ParseDeviceToken returns the userId
        // field of the reply.
        request.AddParameter("deviceToken", deviceID);

        ExecutePost(request, endpoint, (response) =>
        {
            onComplete(ParseDeviceToken(response));
        });
    }

    public void GetAppVersion(Action<string> onComplete)
    {
        RestRequest request = new RestRequest();
        string endpoint = baseUrl + "versions/";

        ExecuteGet(request, endpoint, (response) =>
        {
            onComplete(ParseAppVersion(response));
        });
    }

    public void UploadVideo(
        string deviceToken,
        string userId, 
        string vidFilepath, 
        string thumbFilepath, 
        long numUsers,
        string audioID,
        string templateID,
        string contact,
        bool onTV,
        string cityIndex,
        Action<VideoJSON> onComplete)
    {
        Debug.Log("Uploading vid with number: " + contact + " ON TV: " + onTV);
        RestRequest request = new RestRequest();
        string endpoint = baseUrl + "videos/";

        request.AddParameter("deviceToken", deviceToken);
        request.AddParameter("userId", userId);
        // Uses the short date pattern of the current culture, so the format varies with the device
        // locale.
        request.AddParameter("date", DateTime.Now.ToString("d"));
        request.AddParameter("name", Path.GetFileName(vidFilepath));
        request.AddParameter("numberOfUsers", numUsers.ToString());
        // Sends true unless DeviceHelper reports a low-end device.
        request.AddParameter("cameraResolution", !DeviceHelper.Instance.IsLowEndDevice());
        request.AddParameter("audioTemplateId", audioID);
        request.AddParameter("videoTemplateId", templateID);
        request.AddParameter("onTv", onTV);
        request.AddParameter("userContact", contact);
        request.AddParameter("device", SystemInfo.deviceModel);
        request.AddParameter("version", StoreVersion.GetStoreVersion());
        request.AddParameter("venueId", cityIndex);

        // The two files are attached as the media and thumb parts of the request, next to the form
        // parameters above.
        request.AddFile("media", vidFilepath);
        request.AddFile("thumb", thumbFilepath);

        ExecutePost(request, endpoint, (response) =>
        {
            VideoJSON video = ParseVideo(response);
            onComplete(video);
        });
    }

    public void DeleteVideo(
        string deviceToken,
        string userId,
        string videoId,
        string token)
    {
        RestRequest request = new RestRequest();
        string endpoint = baseUrl + string.Format("videos/{0}/remove", videoId);

        request.AddParameter("videoId", videoId);
        request.AddParameter("userId", userId);
        request.AddParameter("deviceToken", deviceToken);
        request.AddParameter("token", token);

        // No callback is passed, so the outcome is visible only through OnError.
        ExecutePost(request, endpoint);
    }

    public void GetDeletionToken(
        string deviceToken,
        string userId,
        Action<string> onComplete)
    {
        RestRequest request = new RestRequest();
        string endpoint = baseUrl + "tokens/generate";

        request.AddParameter("deviceToken", deviceToken);
        request.AddParameter("userId", userId);

        ExecutePost(request, endpoint, (response) =>
        {
            // onComplete is optional here; passing null still sends the request.
            if (onComplete != null)
                onComplete(ParseDeletionToken(response));
        });
    }

    public void EditOnTvStatus(
        string deviceToken,
        string userId,
        string videoId,
        bool tvStatus,
        string contact,
        Action onComplete)
    {
        RestRequest request = new RestRequest();
        string endpoint = baseUrl + String.Format("videos/{0}/ontv", videoId);

        request.AddParameter("videoId", videoId);
        request.AddParameter("userId", userId);
        request.AddParameter("deviceToken", deviceToken);
        request.AddParameter("onTv", tvStatus);
        request.AddParameter("userContact", contact);

        ExecutePost(request, endpoint, (response) =>
        {
            if (onComplete != null)
                onComplete();
        });
    }


    // Server response creation

    private string ParseAppVersion(Dictionary<string, object> json)
    {
        if (json == null)
            return null;

        // Expects a versions array of objects, each with a numeric version field, and returns the
        // highest as a string: for example, [3, 7, 5] yields "7". An empty array makes Max throw
        // InvalidOperationException.
        JArray versionArray = (JArray)json["versions"];
        List<long> versions = new List<long>();

        foreach (JToken version in versionArray)
        {
            versions.Add((long)version["version"]);
        }

        return versions.Max().ToString();
    }

    private string ParseDeletionToken(Dictionary<string, object> json)
    {
        if (json == null)
            return null;

        return (string)json["token"];
    }

    private string ParseDeviceToken(Dictionary<string, object> json)
    {
        if (json == null)
            return null;

        return (string)json["userId"];
    }

    private VideoJSON ParseVideo(Dictionary<string, object> json)
    {
        if (json == null)
            return null;

        // numberOfUsers arrives boxed as a long, so it is unboxed as long and then narrowed to
        // int; unboxing it straight to int would throw InvalidCastException. A missing key throws
        // KeyNotFoundException from the dictionary indexer. Unlike ParseVideoList, this leaves
        // name unset.
        return new VideoJSON
        {
            numUsers = (int)(long)json["numberOfUsers"],
            id = (string)json["id"],
            hot = (bool)json["hot"],
            fileURL = (string)json["videoUrl"],
            shortUrl = (string)json["shortUrl"],
            thumbURL = (string)json["placeholderWeb"],
            audioTemplateId = (string)json["audioTemplateId"],
            videoTemplateId = (string)json["videoTemplateId"],
            audioTemplateName = (string)json["audioTemplateName"],
            videoTemplateName = (string)json["videoTemplateName"]
        };
    }

    private List<VideoJSON> ParseVideoList(Dictionary<string, object> json)
    {
        Debug.Log("HELLO LIST");
        if (json == null)
        {
            Debug.Log("Returning nothing");
            return null;
        }

        // Nested arrays arrive as JArray. Each element is read by key, and explicit casts convert
        // the JTokens to the target types.
        JArray array = (JArray)json["videos"];
        List<VideoJSON> videoList = new List<VideoJSON>();

        foreach (JToken o in array) 
        {
            VideoJSON video = new VideoJSON();
            video.name = (string)o["name"];
            video.numUsers = (int)(long)o["numberOfUsers"];
            video.id = (string)o["id"];
            video.hot = (bool)o["hot"];
            video.fileURL = (string)o["videoUrl"];
            video.shortUrl = (string)o["shortUrl"];
            video.thumbURL = (string)o["placeholderWeb"];
            video.audioTemplateId = (string)o["audioTemplateId"];
            video.videoTemplateId = (string)o["videoTemplateId"];
            video.audioTemplateName = (string)o["audioTemplateName"];
            video.videoTemplateName = (string)o["videoTemplateName"];
            videoList.Add(video);     
        }

        return videoList;
    }

    private List<MusicJSON> ParseAudioList(Dictionary<string, object> json)
    {
        if (json == null)
            return null;

        List<MusicJSON> audioList = new List<MusicJSON>();

        JArray array = (JArray)json["audioTemplates"];
        foreach (JToken o in array)
        {
            MusicJSON item = new MusicJSON();
            item.id = (string)o["id"];
            item.locked = (bool)o["locked"];
            item.title = (string)o["title"];
            item.position = (long)o["position"];
            // The -1 starting value is always overwritten before it is used.
            long modelLastModified = -1;

            // The download URL comes from bundleAndroidUrl, while the timestamp is read from
            // modelAndroidUpdatedAt and converted by DateTimeExt.FromUnixTime.
            item.fileURL = (string)o["bundleAndroidUrl"];
            modelLastModified = (long)o["modelAndroidUpdatedAt"];

            item.lastModified = DateTimeExt.FromUnixTime(modelLastModified);

            audioList.Add(item);
        }

        return audioList;
    }

    private List<AddressJSON> ParseAddressList(Dictionary<string, object> json)
    {
        if (json == null)
            return null;

        List<AddressJSON> address = new List<AddressJSON>();

        JArray array = (JArray)json["venues"];
        foreach (JToken token in array)
        {
            AddressJSON add = new AddressJSON();
            add.id = (string)token["id"];

            // appTitle is optional; when it is absent, address stays null. Encoded ampersands are
            // decoded, so "A &amp; B" becomes "A & B". date is never set here.
            if (token["appTitle"] != null)
                add.address = ((string)token["appTitle"]).Replace("&amp;", "&");

            address.Add(add);
        }

        return address;
    }

    private List<TemplateJSON> ParseTemplateList(Dictionary<string, object> json)
    {
        if (json == null)
            return null;

        JArray array = (JArray)json["videoTemplates"];
        List<TemplateJSON> templateList = new List<TemplateJSON>();

        foreach (JToken o in array)
        {
            TemplateJSON template = new TemplateJSON();
            template.id = (string)o["id"];
            template.locked = (bool)o["locked"];
            template.title = (string)o["title"];
            template.position = (long)o["position"];
            long modelLastModified = -1;

            // Only the model URL and its update time are read, so thumbURL stays null.
            template.fileURL = (string)o["modelAndroidUrl"];
            modelLastModified = (long)o["modelAndroidUpdatedAt"];
            
            template.lastModified = DateTimeExt.FromUnixTime(modelLastModified);

            templateList.Add(template);
        }

        return templateList;
    }


    // Server execution

    private void ExecutePost(RestRequest request, string endPoint, Action<Dictionary<string, object>> onComplete = null)
    {
        // A new client is built for each call, with the full endpoint as its base URL. The
        // Json.NET handler is registered for each JSON content type so that the body is
        // deserialized into the dictionary.
        RestClient client = new RestClient(endPoint);
        client.AddHandler("application/json", JsonDotNetSerializer.Default);
        client.AddHandler("text/json", JsonDotNetSerializer.Default);
        client.AddHandler("text/x-json", JsonDotNetSerializer.Default);
        client.AddHandler("text/javascript", JsonDotNetSerializer.Default);
        client.AddHandler("*+json", JsonDotNetSerializer.Default);

        // Milliseconds: POST requests allow 12 seconds, twice the GET timeout.
        client.Timeout = 12000;

        request.JsonSerializer = JsonDotNetSerializer.Default;
        request.Method = Method.POST;
        request.RequestFormat = DataFormat.Json;
        request.AddHeader("Content-Type", "application/json");
        // RootElement names data as the member to deserialize from. The status, message and code
        // fields are read separately from the raw body below.
        request.RootElement = "data";

        // POST requests go through the system proxy with the default network credentials; GET
        // requests set no proxy.
        client.Proxy = WebRequest.GetSystemWebProxy();
        client.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;

        // This static callback applies to every HTTPS connection in the process and is reassigned
        // on each call.
        ServicePointManager.ServerCertificateValidationCallback = 
            new RemoteCertificateValidationCallback(MyRemoteCertificateValidationCallback);
      
        // Declared before ExecuteAsync so that the completion closure can remove this same handle
        // from asyncRequests.
        RestRequestAsyncHandle asyncHandle = null;
        asyncHandle = client.ExecuteAsync<Dictionary<string, object>>(request, (response) =>
        {
            Debug.Log("Executed POST at: " + endPoint + "\nReceived: " + response.Content);
            if (!string.IsNullOrEmpty(response.ErrorMessage))
            {
                string error = response.ErrorMessage;
                if (response.ErrorException != null)
                    error = error + "\n" + response.ErrorException;
                Debug.LogError(error);
            }

            // The envelope is read from the raw body, separately from response.Data. An empty body
            // yields null and takes the else branch.
            ServerResponse parse = JsonConvert.DeserializeObject<ServerResponse>(response.Content);

            if (parse != null)
            {
                // A success status can still come with a transport error message, which is
                // forwarded to OnError.
                if (parse.status == "success")
                {
                    if (!string.IsNullOrEmpty(response.ErrorMessage))
                    {
                        if (OnError != null)
                            OnError(response.ErrorMessage);
                    }
                }
                else
                {
                    Debug.LogError("Error from server: " + parse.message + " Code: " + parse.code + " URL: " + endPoint);
                    if (OnError != null)
                        OnError(parse.message);
                }

                // onComplete runs whenever an envelope was parsed, even when the status is not
                // success. For example, {"status":"error","message":"m","code":4} raises
                // OnError("m") and still passes Data to onComplete.
                if (onComplete != null)
                    onComplete(response.Data);
            }
            else
            {
                if (OnError != null)
                    OnError(response.ErrorMessage ?? response.StatusDescription);
                if (onComplete != null)
                    onComplete(null);
            }

            // Completed requests leave the pending list, so cancellation only reaches live
            // requests.
            lock (asyncRequests) asyncRequests.Remove(asyncHandle);

        });

        // Added after ExecuteAsync returns, under the same lock used for removal.
        lock (asyncRequests) asyncRequests.Add(asyncHandle);
    }

    private void ExecuteGet(RestRequest request, string endPoint, Action<Dictionary<string, object>> onComplete)
    {
        RestClient client = new RestClient(endPoint);
        client.AddHandler("application/json", JsonDotNetSerializer.Default);
        client.AddHandler("text/json", JsonDotNetSerializer.Default);
        client.AddHandler("text/x-json", JsonDotNetSerializer.Default);
        client.AddHandler("text/javascript", JsonDotNetSerializer.Default);
        client.AddHandler("*+json", JsonDotNetSerializer.Default);

        // GET requests time out after 6000 ms.
        client.Timeout = 6000;

        request.JsonSerializer = JsonDotNetSerializer.Default;
        request.Method = Method.GET;
        request.RequestFormat = DataFormat.Json;
        request.AddHeader("Content-Type", "application/json");
        request.RootElement = "data";

        ServicePointManager.ServerCertificateValidationCallback = 
            new RemoteCertificateValidationCallback(MyRemoteCertificateValidationCallback);
    
        RestRequestAsyncHandle asyncHandle = null;
        asyncHandle = client.ExecuteAsync<Dictionary<string, object>>(request, (response) =>
        {
            Debug.Log("Executed GET at: " + endPoint + "\nReceived: " + response.Content);
            if (!string.IsNullOrEmpty(response.ErrorMessage))
            {
                string error = response.ErrorMessage;
                if (response.ErrorException != null)
                    error = error + "\n" + response.ErrorException;
                Debug.LogError(error);
            }

            ServerResponse parse = JsonConvert.DeserializeObject<ServerResponse>(response.Content);

            if (parse != null)
            {
                if (parse.status == "success")
                {
                    if (!string.IsNullOrEmpty(response.ErrorMessage))
                    {
                        Debug.Log(response.ErrorMessage);
                        if (OnError != null)
                            OnError(response.ErrorMessage);
                    }
                }
                else
                {
                    Debug.LogError("Error from server: " + parse.message + " Code: " + parse.code);
                    if (OnError != null)
                        OnError(parse.message);
                }

                if (onComplete != null)
                    onComplete(response.Data);
              
            }
            else
            {
                if (OnError != null)
                    OnError(response.ErrorMessage ?? response.StatusDescription);
                onComplete(null);
            }

            lock (asyncRequests) asyncRequests.Remove(asyncHandle);
     
        });

        lock (asyncRequests) asyncRequests.Add(asyncHandle);
    }

    public bool MyRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        // Returns true only when SslPolicyErrors is None, so a name mismatch, a missing
        // certificate or a chain error rejects the connection.
        bool isOk = sslPolicyErrors == SslPolicyErrors.None;
        return isOk;
    }


    // Server data structures

    public class AddressJSON
    {
        public AddressJSON() { }

        /// <summary>
        /// date is set only through this constructor; ParseAddressList uses the parameterless one
        /// and leaves date null.
        /// </summary>
        public AddressJSON(string id, string address, string date)
        {
            this.id = id;
            this.address = address;
            this.date = date;
        }

        public string id { get; set; }
        public string address { get; set; }
        public string date { get; set; }

    }

    public class MusicJSON
    {
        public MusicJSON() { }

        public string id { get; set; }
        public string fileURL { get; set; }
        public DateTime lastModified { get; set; }
        public long position { get; set; }
        public string title { get; set; }
        public bool locked { get; set; }

        public void SetIsNew(bool isNew)
        {
            // The flag is stored in PlayerPrefs under the id followed by IsNew, so it persists
            // between sessions. TemplateJSON builds the same key, so objects of either class with
            // equal ids share one flag.
            PlayerPrefs.SetInt(id + "IsNew", isNew ? 1 : 0);
        }

        public bool GetIsNew()
        {
            // An id that was never flagged reads as not new.
            return PlayerPrefs.GetInt(id + "IsNew", 0) == 1;
        }
    }

    public class TemplateJSON
    {
        public TemplateJSON() { }

        public string id { get; set; }
        public string fileURL { get; set; }
        public string thumbURL { get; set; }
        public long position { get; set; }
        public string title { get; set; }
        public bool locked { get; set; }
        public DateTime lastModified { get; set; }

        public void SetIsNew(bool isNew)
        {
            PlayerPrefs.SetInt(id + "IsNew", isNew ? 1 : 0);
        }

        public bool GetIsNew()
        {
            return PlayerPrefs.GetInt(id + "IsNew", 0) == 1;
        }
    }

    public class VideoJSON
    {
        public VideoJSON() { }

        public string id { get; set; }
        public string name { get; set; }
        public int numUsers { get; set; }
        public bool hot { get; set; }
        public string fileURL { get; set; }
        public string thumbURL { get; set; }
        public string shortUrl { get; set; }
        public string audioTemplateId { get; set; }
        public string videoTemplateId { get; set; }
        public string audioTemplateName { get; set; }
        public string videoTemplateName { get; set; }
    }

    /// <summary>
    /// Envelope fields read from the top level of each response body; a status of success marks a
    /// successful call.
    /// </summary>
    public class ServerResponse
    {
        public ServerResponse() { }

        public string status { get; set; }
        public string message { get; set; }
        public long code { get; set; }
    }
}
