// The app's calls to the content server (ContentDownload, CMSRequests), made directly as the online branch behind
// the app's network date check makes them, against the in-process server stand-in.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class ServerTests : AppTest {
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

	// The first item of a server list (audiotemplates, videotemplates), as the server holds it.
	static JToken First(string list) {
		var seed = (System.Collections.Generic.Dictionary<string, JToken>)typeof(CmsServer).GetField("seed", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Server);
		return seed[list].First.First[0];
	}

	// Waits until the downloads DownloadMissingAssets started have finished.
	static void Download() {
		bool done = false;
		Cd.OnAllDownloadsComplete += () => done = true;
		Cd.DownloadMissingAssets();
		Assert.True(Until(() => done), "downloads did not finish");
	}

	static CMSRequests.VideoJSON Read(string id) { return Answer<CMSRequests.VideoJSON>(done => new CMSRequests().GetVideoByID(id, done)); }

	// What a first start runs behind LoadingStateController.Init's check: shipped bundles copied and recorded in DownloadedIDs.txt.
	void InitLocalFiles() {
		AssetLoader.Instance.ClearFiles();
		AssetLoader.Instance.InitLocalFiles();
		Assert.True(Until(() => File.Exists(Db) && File.ReadAllLines(Db).Length == 27));
	}

	[Fact]
	public void MissingChecksCompareTheServerListsWithDownloadedIDs() {
		InitLocalFiles();
		Assert.True(Answer<bool>(Cd.IsMissingAudio));
		Assert.False(Answer<bool>(Cd.IsMissingTemplate));
		File.WriteAllLines(Db, File.ReadAllLines(Db).Where(l => !l.StartsWith("58b2c0de0000000000000007")));
		Assert.True(Answer<bool>(Cd.IsMissingTemplate));
	}

	// In New York, a song and a template changed on the server an hour ago, after their download yesterday: the checks
	// report them, the downloads fetch them again, and then neither check reports anything.
	[Fact]
	public void ChangedItemsAreReportedAndFetchedAgain() {
		Environment.SetEnvironmentVariable("TZ", "America/New_York");
		TimeZoneInfo.ClearCachedData();
		JToken song = First("audiotemplates"), template = First("videotemplates");
		long hourAgo = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 3600, seeded = (long)song["modelAndroidUpdatedAt"];
		lock (Server) song["modelAndroidUpdatedAt"] = template["modelAndroidUpdatedAt"] = hourAgo;
		try {
			InitLocalFiles();
			File.WriteAllLines(Db, File.ReadAllLines(Db).Select(l => l.Split("||")).Select(f => string.Join("||", f[0], f[1], hourAgo - 86400, f[3])));
			Assert.True(Answer<bool>(Cd.IsMissingTemplate));
			int before = Server.Requests.Count;
			Download();
			Assert.Contains(Server.Requests.Skip(before), r => r.Path == "/bundles/58b2c0de0000000000000001Alien.unityBundle");
			Assert.False(Answer<bool>(Cd.IsMissingAudio));
			Assert.False(Answer<bool>(Cd.IsMissingTemplate));
		} finally {
			lock (Server) song["modelAndroidUpdatedAt"] = template["modelAndroidUpdatedAt"] = seeded;
			Environment.SetEnvironmentVariable("TZ", null);
			TimeZoneInfo.ClearCachedData();
		}
	}

	// After DeleteAllAsset the downloads make their folders again; a song the server fails to send is not recorded, so the
	// next check still reports it missing.
	[Fact]
	public void DownloadsAfterDeleteAllAssetRecordOnlyWhatArrived() {
		JToken song = First("audiotemplates").Parent.Last;
		string url = (string)song["bundleAndroidUrl"];
		lock (Server) song["bundleAndroidUrl"] = Server.Url + "bundles/missing.unityBundle";
		try {
			Cd.DeleteAllAsset();
			Download();
			Assert.True(File.Exists(Path.Combine(Data, "TemplateAssets", "58b2c0de0000000000000001Alien.unityBundle")));
			Assert.True(File.Exists(Path.Combine(Data, "MusicAssets", "58a1c0de0000000000000001Sunrise.unityBundle")));
			Assert.True(Answer<bool>(Cd.IsMissingAudio));
		} finally {
			lock (Server) song["bundleAndroidUrl"] = url;
		}
	}

	// The on-TV edit of an uploaded video sends the status asked for.
	[Fact]
	public void OnTvEditSendsTheRequestedStatus() {
		var video = new MyVideoData(Environment.GetEnvironmentVariable("CMSTEST_VIDEO_PATH"), Environment.GetEnvironmentVariable("CMSTEST_THUMBNAIL_PATH"), new MyVideoData.MyVideoJSON { numberOfUsers = 1 }, null);
		video.data.id = Answer<string>(done => Cd.UploadVideo(video, (id, url) => done(id)));
		Answer<bool>(done => Cd.EditOnTvStatus(video, true, () => done(true)));
		Assert.Equal("True", Server.Requests.Last(r => r.Path == "/videos/" + video.data.id + "/ontv").Form["onTv"]);
	}

	[Fact]
	public void ServerErrorAnswerGivesANullResult() {
		int before = Server.Requests.Count;
		Assert.Null(Read("000000000000000000000000"));
		Assert.Contains(Server.Requests.Skip(before), r => r.Path == "/videos/000000000000000000000000");
	}
}
