/*
 * The content of one info panel: texts, the sprite name of its image, the two panel colours as
 * HTML colours, which panel parts and edges show, and the link opened from it with the analytics
 * category of that event.
 */
public class InfoData
{
	public string title;
	public string body;
	public string image;
	public string leftPanelColour;
	public string rightPanelColour;
	public string URL;
	public bool showLeft;
	public bool showEdge;
	public bool showRightEdge;
	public Calromex.Analytics.Category analyticsCategory;

	public InfoData(string title, string body, string image, string leftPanelColour, string rightPanelColour, string url,
		bool showLeft, bool showEdge, bool showRightEdge, Calromex.Analytics.Category analyticsCategory) {
		this.title = title;
		this.body = body;
		this.image = image;
		this.leftPanelColour = leftPanelColour;
		this.rightPanelColour = rightPanelColour;
		URL = url;
		this.showLeft = showLeft;
		this.showEdge = showEdge;
		this.showRightEdge = showRightEdge;
		this.analyticsCategory = analyticsCategory;
	}
}
