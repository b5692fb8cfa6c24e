// The start as the program runs it: intro video, loading screen, then the app's own date check ends it at the blocker popup.
using System.IO;
using UnityEngine;
using Xunit;

public class BlockerTests : AppTest {
	[Fact]
	public void StartEndsAtTheBlockerPopup() {
		Directory.CreateDirectory(Path.Combine(Data, "MusicAssets"));
		MainScene.Build();
		var loading = Find<LoadingStateController>();
		Engine.Run(2);
		Assert.True(loading.introVideo.activeInHierarchy);
		Assert.False(loading.blockerPopup.activeSelf);
		Engine.Run(4);
		Assert.False(loading.introVideo.activeSelf);
		Assert.True(loading.blockerPopup.activeInHierarchy);
		Assert.False(Directory.Exists(Path.Combine(Data, "MusicAssets")));
		Assert.False(File.Exists(Path.Combine(Data, "DownloadedIDs.txt")));
		Assert.True(IsState(StateMachine.Instance.Loading));
	}
}
