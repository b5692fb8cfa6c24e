// The app's calls to the content server (ContentDownload, CMSRequests), made directly as the online branch behind
// the app's network date check makes them, against the in-process server stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class ServerTests : AppTest {
	const string Starlight = "58a1c0de0000000000000003";
	static ContentDownload Cd { get { return ContentDownload.Instance; } }
	string Db { get { return Path.Combine(Data, "DownloadedIDs.txt"); } }

	static bool Until(Func<bool> done) { return Engine.RunUntil(done, 30); }

	// Steps the engine until the call's callback (maybe on a RestSharp thread) has answered.
	static T Answer<T>(Action<Action<T>> call) {
		bool done = false;
		T result = default(T);
		call(r => { result = r; done = true; });
		Assert.True(Until(() => done), "no answer");
		return result;
	}

	static CMSRequests.VideoJSON Read(string id) { return Answer<CMSRequests.VideoJSON>(done => new CMSRequests().GetVideoByID(id, done)); }

	// What a first start runs behind LoadingStateController.Init's check: shipped bundles copied and recorded in DownloadedIDs.txt.
	void InitLocalFiles() {
		AssetLoader.Instance.ClearFiles();
		AssetLoader.Instance.InitLocalFiles();
		Assert.True(Until(() => File.Exists(Db) && File.ReadAllLines(Db).Length == 27));
	}

	[Fact]
	public void AppVersionCheckComparesTheServersNewestWithThisBuild() {
		int before = Server.Requests.Count;
		Assert.True(Answer<bool>(Cd.IsLatestVersion));
		// The seed's newest is 13, this build's; a newer one on the server makes the check fail.
		var seed = (Dictionary<string, JToken>)typeof(CmsServer).GetField("seed", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Server);
		JArray versions = (JArray)seed["versions"]["versions"];
		lock (Server) versions.Add(new JObject { ["version"] = 14 });
		try {
			Assert.False(Answer<bool>(Cd.IsLatestVersion));
		} finally {
			lock (Server) versions.Last.Remove();
		}
		Assert.Equal(2, Server.Requests.Skip(before).Count(r => r.Method == "GET" && r.Path == "/versions/"));
	}

	[Fact]
	public void MissingChecksCompareTheServerListsWithDownloadedIDs() {
		InitLocalFiles();
		Assert.True(Answer<bool>(Cd.IsMissingAudio));
		Assert.False(Answer<bool>(Cd.IsMissingTemplate));
		File.WriteAllLines(Db, File.ReadAllLines(Db).Where(l => !l.StartsWith("58b2c0de0000000000000007")));
		Assert.True(Answer<bool>(Cd.IsMissingTemplate));
	}

	[Fact]
	public void DownloadMissingAssetsFetchesTheNewSongForTheLoader() {
		InitLocalFiles();
		int before = Server.Requests.Count;
		bool complete = false;
		Cd.OnAllDownloadsComplete += () => complete = true;
		Cd.DownloadMissingAssets();
		Assert.True(Until(() => complete));
		string name = Starlight + "Starlight.unityBundle";
		Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "bundles", name)), File.ReadAllBytes(Path.Combine(Data, "MusicAssets", name)));
		Assert.Equal(new[] { "/bundles/" + name }, Server.Requests.Skip(before).Where(r => r.Path.StartsWith("/bundles/")).Select(r => r.Path));
		Assert.Contains(File.ReadAllLines(Db), l => l.StartsWith(Starlight + "||/MusicAssets/" + name + "||"));
		Assert.False(Answer<bool>(Cd.IsMissingAudio));
		AssetLoader.Instance.Init();
		Assert.True(Until(() => AssetLoader.Instance.myVideoDataList != null));
		Assert.Equal(new[] { "Moonwalk", "Starlight", "Sunrise" }, AssetLoader.Instance.musicDataList.Select(m => m.data.title).OrderBy(t => t));
	}

	[Fact]
	public void CityListGivesTheServersVenues() {
		List<CityData> cities = Answer<List<CityData>>(Cd.GetCityList);
		Assert.Equal(new[] { "N/A", "London Palladium", "Manchester Arena & Bar", "Glasgow Hydro" }, cities.Select(c => c.address));
		Assert.Equal("588612d460786266048b4567", cities[0].id);
	}

	[Fact]
	public void UploadedVideoIsRemovedWithAFreshDeletionToken() {
		string video = Path.Combine(Data, "Video_1.mp4"), thumb = Path.Combine(Data, "Video_1.jpg");
		File.WriteAllBytes(video, new byte[] { 0, 0, 0, 24, 102, 116, 121, 112 });
		File.WriteAllBytes(thumb, new byte[] { 255, 216, 255, 217 });
		var vid = new MyVideoData(video, thumb, new MyVideoData.MyVideoJSON { numberOfUsers = 2, audioId = Starlight,
			templateId = "58b2c0de0000000000000001", userContact = "", cityID = "588612d460786266048b4567" }, null);
		int before = Server.Requests.Count;
		string[] up = Answer<string[]>(done => Cd.UploadVideo(vid, (id, url) => done(new[] { id, url })));
		string userId = PlayerPrefs.GetString("UserId");
		Assert.StartsWith(Server.Url + "uploads/", up[1]);
		CmsServer.Req upload = Server.Requests.Skip(before).Single(r => r.Method == "POST" && r.Path == "/videos/");
		Assert.Equal(new[] { "Video_1.mp4", "Video_1.jpg", userId, "2" }, new[] { "media", "thumb", "userId", "numberOfUsers" }.Select(k => upload.Form[k]));
		Assert.Equal("Starlight", Read(up[0]).audioTemplateName);

		vid.data.id = up[0];
		bool deleted = false;
		Cd.DeleteVideo(vid, () => deleted = true);
		Assert.True(Until(() => deleted));
		Assert.True(Engine.RunUntil(() => Read(up[0]) == null, 2), "the video is still on the server");
		List<CmsServer.Req> log = Server.Requests.Skip(before).ToList();
		int gen = log.FindIndex(r => r.Path == "/tokens/generate"), remove = log.FindIndex(r => r.Path == "/videos/" + up[0] + "/remove");
		Assert.True(gen >= 0 && remove > gen);
		Assert.Equal(userId, log[remove].Form["userId"]);
		Assert.False(string.IsNullOrEmpty(log[remove].Form["token"]));
	}

	[Fact]
	public void ServerErrorAnswerGivesANullResult() {
		int before = Server.Requests.Count;
		Assert.Null(Read("000000000000000000000000"));
		Assert.Contains(Server.Requests.Skip(before), r => r.Path == "/videos/000000000000000000000000");
	}
}
