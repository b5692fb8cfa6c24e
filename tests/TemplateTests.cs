// The face-filter templates as the app drives them through TemplateController, and the rules of TemplateCommon and the carousel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TemplateTests : AppTest {
	const string Tpl = "58b2c0de00000000000000";
	static NotificationCenter NC { get { return NotificationCenter.DefaultCenter; } }

	public static IEnumerable<object[]> Bundles() {
		return Enumerable.Range(1, 25).Select(n => new object[] { Tpl + n.ToString("00") });
	}

	static TemplateData Data_(string id) { return AssetLoader.Instance.templateDataList.First(t => t.data.id == id); }
	static TemplateBase Active() {
		return Field<TemplateBase>(Find<TemplateController>(), "activeTemplate");
	}

	// Records the notifications the app posts that these tests count.
	class Counter : MonoBehaviour {
		public List<object> Created = new List<object>();
		public int Beats;
		void CreateTemplate(Notification n) { Created.Add(n.data); }
		void MusicBeatEvent() { Beats++; }
	}
	static Counter Count() {
		var c = new GameObject("Counter").AddComponent<Counter>();
		NC.AddObserver(c, "CreateTemplate");
		NC.AddObserver(c, "MusicBeatEvent");
		return c;
	}

	// Templates whose Update shows the faces in view (x < 9999) and hides the parked ones.
	static readonly string[] Hides = ("Alien DayOfTheDead DiscoHead Diver FlowerPower GlamRock Gold Harajuku HeadBanger Octopus PartyPaint PopArt "
		+ "PuzzleV2_Prototype Reindeer Seventies TeddyBoy").Split(' ');

	// Picked as the carousel does (CreateTemplate with its data), then prepared by the countdown, played while recording
	// with the song's beats, paused, resumed, stopped when the recording is cancelled, and disposed when another is picked.
	[Theory, MemberData(nameof(Bundles))]
	public void TemplateRunsThroughTheApp(string id) {
		Tracker.TrackedFaces = 2;   // faces 0 and 1 are in view
		GoHome();
		var tc = Find<TemplateController>();
		var count = Count();
		var test = Data_(Tpl + "25");
		NC.PostNotification(null, "CreateTemplate", test);
		Engine.Step();
		Material vidMat = tc.vidRender.sharedMaterial;
		TemplateData data = Data_(id);
		TemplateBase t = null;
		Animator anim = null;
		var errors = Errors(() => {
			NC.PostNotification(null, "CreateTemplate", data);
			t = Active();
			Engine.Run(1);
			anim = t is AppleHeadTemplate ? t.GetComponentsInChildren<Animator>(true).First() : null;   // its effect animates only while recording
			if (anim) Assert.False(anim.enabled);
			StateMachine.Instance.ChangeState(StateMachine.Instance.Countdown);
			Assert.True(Engine.RunUntil(() => IsState(StateMachine.Instance.Recording), 5));
			Engine.Run(3);
			Assert.True(count.Beats > 0, "no beats");
			if (anim) Assert.True(anim.enabled);
			if (Hides.Contains(data.data.title))
				for (int i = 0; i < t.trackedMeshes.Length; i++) Assert.Equal(i < 2, t.trackedMeshes[i].enabled);
			NC.PostNotification(null, "PauseTemplate");
			Engine.Run(0.5f);
			NC.PostNotification(null, "ResumeTemplate");
			Engine.Run(3);
			Find<RecordingStateController>().GoHome();
			Assert.True(Engine.RunUntil(() => IsState(StateMachine.Instance.Home), 5));
			Engine.Run(1);
			if (anim) Assert.False(anim.enabled);
			NC.PostNotification(null, "CreateTemplate", test);
			Engine.Run(1);
		});
		Assert.Empty(errors);
		string title = data.data.title;
		Assert.Equal(title.Contains("V2") ? title.Insert(title.IndexOf("V2"), "Template") : title + "Template", t.GetType().Name);
		Assert.True(t == null, "the template was not destroyed");
		Assert.IsType<TestTemplate>(Active());
		Assert.Same(vidMat, tc.vidRender.sharedMaterial);   // the video material back as before
	}

	// A drag let go between items snaps to the nearest one, which posts CreateTemplate once with its data.
	[Fact]
	public void ReleasingTheCarouselSelectsTheNearestItemOnce() {
		GoHome();
		var carousel = Find<HomeStateController>().templateCarousel;
		var count = Count();
		var scroll = carousel.GetComponent<UnityEngine.UI.ScrollRect>();
		float a = carousel.GetXPositionToItem(2), b = carousel.GetXPositionToItem(3);
		scroll.normalizedPosition = new Vector2(a + 0.3f * (b - a), 0);
		carousel.OnPointerUp(new UnityEngine.EventSystems.PointerEventData());
		Engine.Run(2);
		Assert.True(carousel.IsItemSelected(2));
		Assert.Single(count.Created);
		var item = carousel.content.GetComponentsInChildren<TemplateCarouselItem>().First(i => i.position == 2);
		var data = (TemplateData)count.Created[0];
		Assert.Equal(item.label.GetComponent<Text>().text, data.data.title);
		Assert.Equal(data.data.title + "Template", Active().GetType().Name);
		Assert.StartsWith(data.data.title + " - ", carousel.selectedNameLabel.GetComponent<Text>().text);
	}

	// On a device built before 2014 a template keeps two tracked faces (the others destroyed) and the carousel says 2 performers.
	[Theory, InlineData(2012, 2), InlineData(2014, 3)]
	public void LowEndDevicesKeepTwoFaces(int year, int faces) {
		com.ixvotra.calromex.CalromexLib.DeviceYear = year;
		Tracker.TrackedFaces = 3;
		GoHome();
		var carousel = Find<HomeStateController>().templateCarousel;
		Engine.Click(carousel.content.GetComponentsInChildren<TemplateCarouselItem>().First(i => i.label.GetComponent<Text>().text == "DiscoHead").gameObject);
		Engine.Run(2);
		var t = Active();
		Assert.IsType<DiscoHeadTemplate>(t);
		Assert.Equal("DiscoHead - " + faces + " Performers", carousel.selectedNameLabel.GetComponent<Text>().text);
		var prefab = Data_(Tpl + "04").Prefab.GetComponent<TemplateBase>();
		Assert.Equal(prefab.trackedMeshes.Take(faces).Select(r => r.name), t.trackedMeshes.Select(r => r.name));
		Assert.Equal(prefab.trackedObjects.Take(faces).Select(o => o.name), t.trackedObjects.Select(o => o.name));
		Assert.Equal(faces, t.GetComponentsInChildren<Renderer>(true).Count(r => prefab.trackedMeshes.Any(p => p.name == r.name)));
		Assert.Equal(faces, t.GetComponentsInChildren<Transform>(true).Count(o => prefab.trackedObjects.Any(p => p.name == o.name)));
		Assert.True(t.trackedMeshes.All(r => r.GetComponent<MeshFilter>().sharedMesh.vertexCount == 340), "the tracker does not drive the kept faces");
	}

	// Dispose puts back the cameras' culling masks and depth, the layers of the tracked meshes and objects,
	// and the video renderer's material and layer as they were at Init.
	[Fact]
	public void DisposeRestoresCamerasLayersAndTheVideoMaterial() {
		GoHome();
		var tc = Find<TemplateController>();
		NC.PostNotification(null, "CreateTemplate", Data_(Tpl + "25"));
		Engine.Step();
		Material vidMat = tc.vidRender.sharedMaterial;
		NC.PostNotification(null, "CreateTemplate", Data_(Tpl + "04"));
		var t = Active();
		Assert.NotSame(vidMat, tc.vidRender.sharedMaterial);
		Engine.Run(1);
		tc.objCam.cullingMask = 1 << 9; tc.objCam.depth = 5; tc.vidcam.cullingMask = 1 << 10; tc.vidRender.gameObject.layer = 8;
		foreach (var r in t.trackedMeshes) r.gameObject.layer = 9;
		foreach (var o in t.trackedObjects) o.layer = 9;
		NC.PostNotification(null, "CreateTemplate", Data_(Tpl + "25"));
		Assert.Equal(-1, tc.objCam.cullingMask);
		Assert.Equal(0, tc.objCam.depth);
		Assert.Equal(-1, tc.vidcam.cullingMask);
		Assert.Equal(0, tc.vidRender.gameObject.layer);
		Assert.Same(vidMat, tc.vidRender.sharedMaterial);
		Assert.All(t.trackedMeshes, r => Assert.Equal(0, r.gameObject.layer));
		Assert.All(t.trackedObjects, o => Assert.Equal(0, o.layer));
	}

	// The puzzle previewed while its fall runs drops each piece once (no second fall indexing an empty list);
	// a puzzle piece tweens out in full at each of the four steps of a baked sequence, not for one frame after the first.
	[Fact]
	public void PuzzlesDropEachPieceInFull() {
		GoHome();
		var errors = Errors(() => {
			NC.PostNotification(null, "CreateTemplate", Data_(Tpl + "18"));
			Engine.Run(3);
			NC.PostNotification(null, "PreviewTemplate");
			Engine.Run(30);
		});
		Assert.Empty(errors);
		Assert.Equal(12, Field<List<GameObject>>(Active(), "PuzzlePicesFalling").Count);
		var proto = Data_(Tpl + "19").Prefab.GetComponent<PuzzleTemplateV2_Prototype>();
		FieldInfo quality = proto.GetType().GetField("qualityLevel", BindingFlags.Instance | BindingFlags.NonPublic);
		quality.SetValue(proto, Enum.Parse(quality.FieldType, "FullBake"));   // the inspector's setting
		NC.PostNotification(null, "CreateTemplate", Data_(Tpl + "19"));
		var piece = Active().GetComponentsInChildren<PuzzlePiece>(true).First();
		var tweens = new List<int>();   // frames of each tween
		bool was = false;
		Assert.Empty(Errors(() => {
			for (int f = 0; f < 14 * 30; f++) {
				Engine.Step();
				if (piece.isTweening && !was) tweens.Add(0);
				if (piece.isTweening) tweens[tweens.Count - 1]++;
				was = piece.isTweening;
			}
		}));
		Assert.Equal(4, tweens.Count);
		Assert.All(tweens, n => Assert.True(n > 5, "a tween ended after " + n + " frames"));
	}

	// Party paint shows the flash while its animator drives the flash timer; each hair strand of Harajuku moves once
	// with its face (its root's children, not again for each parent).
	[Fact]
	public void AnimatedAndFollowingPartsTrackTheirDrivers() {
		Tracker.TrackedFaces = 2;
		GoHome();
		NC.PostNotification(null, "CreateTemplate", Data_(Tpl + "15"));
		var t = Active();
		Engine.Step();
		GameObject flash = t.transform.Find("FlashEffect").gameObject;
		Assert.False(flash.activeSelf);
		t.GetType().GetField("m_flashTimer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(t, 0.5f);   // as the animator writes it
		Engine.Step();
		Assert.True(flash.activeSelf, "the animated flash was overwritten");
		NC.PostNotification(null, "CreateTemplate", Data_(Tpl + "12"));
		t = Active();
		Engine.Run(1);
		for (int i = 0; i < 2; i++) {
			Transform hair = t.trackedObjects[i].transform;
			Assert.Equal(-0.08f + t.trackedMeshes[i].transform.position.x, (hair.Find("Strands/PigtailL").position - hair.Find("Wig").position).x, 3);
		}
	}
}
