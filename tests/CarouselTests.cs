// The carousel geometry that CarouselBase's comments spell out, with the numbers they give; the snaps, presses and frames of the carousels.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class CarouselTests : AppTest {
	class Row : CarouselBase {
		public Dictionary<int, float> scales = new Dictionary<int, float>(), alphas = new Dictionary<int, float>();
		public int Nearest(float p) { return FindNearestTo(new Vector2(p, 0)); }
		public override void UpdateItemScale(int item, float scale, float alpha) { scales[item] = scale; alphas[item] = alpha; }
	}

	// A carousel on a panel, built as MainScene builds the app's carousels.
	static Row Build(float itemWidth, float itemHeight, bool is16by9 = false) {
		var panel = new GameObject("Panel");
		panel.AddComponent<RectTransform>().sizeDelta = new Vector2(1000, 1000);
		var row = MainScene.Carousel<Row>("Carousel", panel.transform, itemWidth, itemHeight);
		row.is16by9 = is16by9;
		return row;
	}

	// A row of 100-wide items after Init, with count items added.
	static Row Filled(int count) {
		var row = Build(100, 100);
		row.Init();
		for (int i = 0; i < count; i++) row.AddItem(i, new Dictionary<string, string> { { "order", i.ToString() } });
		Engine.Step();
		return row;
	}

	[Fact]
	public void FiveItemsOfWidth100() {
		var row = Build(100, 100);
		Assert.Equal(350, row.GetTotalWidth(5), 3);   // before Init the full-size room is left out
		row.Init();
		for (int i = 0; i < 5; i++) row.AddItem(i, new Dictionary<string, string> { { "order", i.ToString() }, { "label", "L" + i } });
		Engine.Step();
		Assert.Equal(380, row.GetTotalWidth(), 3);
		Assert.Equal(140, row.GetXOffsetForWidth(380), 3);
		var xs = new List<float>();
		foreach (Transform t in row.content.transform) xs.Add(((RectTransform)t).anchoredPosition.x);
		Assert.Equal(new[] { -140f, -70f, 0f, 70f, 140f }, xs.ConvertAll(x => Mathf.Round(x)).ToArray());
		Assert.Equal(-140, row.GetXRelativeToPosition(Vector2.zero), 3);
		Assert.Equal(0, row.GetXRelativeToPosition(new Vector2(0.5f, 0)), 3);
		Assert.Equal(140, row.GetXRelativeToPosition(Vector2.one), 3);
		Assert.Equal(2, row.Nearest(0.5f));
		Assert.Equal(0, row.Nearest(0.1f));
		Assert.Equal(4, row.Nearest(0.95f));
		Assert.Equal(0.5f, row.GetXPositionToItem(2), 3);
		Assert.Equal(1f, row.GetXPositionToItem(4), 3);
		// 25 left of centre: halfway in, scale 0.85 and alpha 0.75; 70 off is out (the minimums).
		row.UpdateItemsForPosition(new Vector2(165f / 280f, 0));
		Assert.Equal(0.85f, row.scales[2], 3);
		Assert.Equal(0.75f, row.alphas[2], 3);
		Assert.Equal(0.7f, row.scales[1], 3);
		row.UpdateItemsForPosition(new Vector2(0.5f, 0));
		Assert.Equal(1f, row.scales[2], 3);
	}

	// The snap tween lasts the normalized distance (0 → 0.5: 0.5 s), and lands on the item.
	[Fact]
	public void ScrollToItemTakesTheNormalizedDistanceInSeconds() {
		var row = Filled(5);
		row.ScrollToItem(2);
		Engine.Run(0.4f);
		Assert.False(row.IsItemSelected(2));
		Assert.InRange(row.GetComponent<CustomScrollRect>().horizontalNormalizedPosition, 0.3f, 0.499f);
		Engine.Run(0.2f);
		Assert.True(row.IsItemSelected(2));
		Assert.Equal(0.5f, row.GetComponent<CustomScrollRect>().horizontalNormalizedPosition, 3);
	}

	// One item has nothing to scroll: its stop is the start, not 0 / 0.
	[Fact]
	public void OneItemStopsAtTheStart() {
		var row = Filled(1);
		Assert.Equal(0f, row.GetXPositionToItem(0));
	}

	// A second tap while a snap runs takes over from it; a press stops it, so the drag alone moves the row,
	// and moving left counts as moving.
	[Fact]
	public void ALaterTapOrAPressTakesOverARunningSnap() {
		var row = Filled(5);
		var items = row.content.GetComponentsInChildren<CarouselItem>();
		Engine.Click(items[4].gameObject);
		Engine.Run(0.2f);
		Engine.Click(items[1].gameObject);
		Engine.Run(1.5f);
		Assert.True(row.IsItemSelected(1));
		Engine.Click(items[4].gameObject);
		Engine.Run(0.2f);
		var content = row.content.GetComponent<RectTransform>();
		float x = content.anchoredPosition.x;
		Drag(items[0], -50);
		Assert.Equal(x - 50, content.anchoredPosition.x, 1);
		Assert.True(row.IsCarouselMoving());
	}

	// The home screen's template carousel: a press on a template during its snap stops the snap, also when the drag
	// makes the row loop, so the template follows the finger.
	[Fact]
	public void APressStopsTheTemplateSnapAcrossALoop() {
		GoHome();
		var carousel = Find<HomeStateController>().templateCarousel;
		var item = carousel.content.GetComponentsInChildren<TemplateCarouselItem>().First(i => i.label.GetComponent<Text>().text == "AppleHead");
		Engine.Click(item.gameObject);
		Engine.Step();
		float x = CenterX(item);
		Drag(item, 350);
		Assert.Equal(x + 350, CenterX(item), 1);
	}

	// Frames before the first item is added: the looping carousels scale an empty row.
	[Fact]
	public void LoopingCarouselsRunFramesBeforeTheirFirstItem() {
		var panel = new GameObject("Panel");
		panel.AddComponent<RectTransform>();
		panel.SetActive(false);
		MainScene.Carousel<TemplateCarousel>("TemplateCarousel", panel.transform, 300, 300);
		MainScene.Carousel<MusicCarousel>("MusicCarousel", panel.transform, 300, 300);
		Assert.Empty(Errors(() => { panel.SetActive(true); Engine.Step(); }));
	}

	// A press on the item and a drag of dx in five frames.
	static void Drag(CarouselItemBase item, float dx) {
		var e = new PointerEventData();
		item.OnPointerDown(e);
		item.OnBeginDrag(e);
		for (int i = 1; i <= 5; i++) {
			e.position = new Vector2(dx * i / 5, 0);
			item.OnDrag(e);
			Engine.Step();
		}
	}

	static float CenterX(Component c) {
		var corners = new Vector3[4];
		c.GetComponent<RectTransform>().GetWorldCorners(corners);
		return (corners[0].x + corners[3].x) / 2;
	}

	[Fact]
	public void SixteenByNineFitsTheLargestBox() {
		var row = Build(160, 100, true);
		row.Init();
		Assert.Equal(160, row.itemWidth, 3);
		Assert.Equal(90, row.itemHeight, 3);
	}
}
