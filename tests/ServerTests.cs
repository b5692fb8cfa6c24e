// The app's calls to the content server (ContentDownload, CMSRequests), made directly as the online branch behind
// the app's network date check makes them, against the in-process server stand-in.
using System;
using System.IO;
using System.Linq;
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

	[Fact]
	public void ServerErrorAnswerGivesANullResult() {
		int before = Server.Requests.Count;
		Assert.Null(Read("000000000000000000000000"));
		Assert.Contains(Server.Requests.Skip(before), r => r.Path == "/videos/000000000000000000000000");
	}
}
