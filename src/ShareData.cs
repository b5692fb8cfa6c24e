/*
 * What the share panel shares: the video's link and id, whether it was submitted, and the
 * analytics category the share events are logged under. The message is kept but the panel uses
 * its own texts.
 */
public class ShareData
{
	public string URL;
	public string message;
	public string Id;
	public bool submitted;
	public Calromex.Analytics.Category AnalyticsCategory;

	public ShareData(string url, string message, string id, bool submitted, Calromex.Analytics.Category category) {
		URL = url;
		this.message = message;
		Id = id;
		this.submitted = submitted;
		AnalyticsCategory = category;
	}
}
