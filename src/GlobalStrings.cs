/*
 * Holds the app's shared constants: dialog and share texts, server paths, local asset paths, file
 * extensions and theme colours. Everything is a compile-time const except DIALOGUE_INTERNET_ERROR,
 * which picks one of two messages from the device clock each time it is read. The server path
 * constants have no leading slash and CMS_BASE_URL ends with one, so they join by plain
 * concatenation. Several paths contain a {0} slot for an id.
 */
using System;
using UnityEngine;

public static class GlobalStrings
{
	/// <summary>
	/// The iOS link is CMS_BASE_URL plus an r/ path, the same form as the CMS_EXTERNAL_ constants,
	/// while the Android link uses the market: scheme.
	/// </summary>
	public const string APP_IOS_LINK = "https://cms.app.example/r/ios_app";
	public const string APP_ANDROID_LINK = "market://details?id=com.ixvotra.brivitix.mixoff";
	/// <summary>
	/// Feeds CMS_VERSION_FILTER below, so changing this value changes every template and audio
	/// query at compile time.
	/// </summary>
	public const string APP_VERSION = "13";

    //Server
	public const string LOADING_NEW_APPVERSION_DIALOG_MSG = "A new version is available. Would you like to update?";
	/// <summary>
	/// Each dialog message here comes with its own yes and no button texts; the no button reads
	/// "Not now" rather than "No".
	/// </summary>
	public const string LOADING_NEW_CONTENT_DIALOG_MSG = "App updates are available. Would you like to download them now?";
	public const string LOADING_NEW_CONTENT_DIALOG_YES = "Yes";
	public const string LOADING_NEW_CONTENT_DIALOG_NO = "Not now";
	public const string LOADING_NEW_CONTENT_PROGRESS_MSG = "Downloading latest content...";

    //City
    public const string PLAYER_PREF_CITY_SELECTED = "CitySelected";
    public const string NA_CITY_ID = "588612d460786266048b4567";

	//Recording
	public const string RECORDING_CANCEL_DIALOG_MSG = "Are you sure you want to cancel your recording?";
	/// <summary>
	/// Yes/No labels for the recording-cancel prompt; the gallery and preview delete prompts below
	/// repeat the same pair under their own names.
	/// </summary>
	public const string RECORDING_CANCEL_DIALOG_YES = "Yes";
	public const string RECORDING_CANCEL_DIALOG_NO = "No";
	public const string RECORDING_PROCESS_MSG = "Processing your video...";
	public const string UPLOADING_VIDEO_MSG = "Uploading your video so you can share with friends and family.";
	public const string SELECT_A_VENUE = "Select a venue";

	//Gallery
	public const string GALLERY_DELETE_DIALOG_MSG = "Are you sure you want to delete this video?";
	public const string GALLERY_DELETE_DIALOG_YES = "Yes";
	public const string GALLERY_DELETE_DIALOG_NO = "No";

	//WARNING
	public const string LOWEND_DETECTED_WARNING_MSG = "To improve lip syncing performance on your model of phone, FX Star will now only track two people at a time on multi-user filters. Now you just need to find a co-star for a true superstar performance";
	/// <summary>
	/// Button and title paired with the low-end warning message above.
	/// </summary>
	public const string LOWEND_DETECTED_WARNING_BUTTON = "Continue";
	public const string LOWEND_DETECTED_WARNING_TITLE = "Two’s company, three's a crowd.";

	//Sharing
	public const string SHARE_MY_VIDEO_FB_MESSAGE = "Just made this epic video with FX Star. It could help me win tickets to The X Factor Live Tour! #FXStar #XFactorLiveShows";
    /// <summary>
    /// In the SHARE_MY_VIDEO_ group the _FB_ and _TW_ texts are identical, as are the _SMS_ and
    /// _WA_ texts. The email one needs its separate _SUBJECT_ constant.
    /// </summary>
    public const string SHARE_MY_VIDEO_TW_MESSAGE = "Just made this epic video with FX Star. It could help me win tickets to The X Factor Live Tour! #FXStar #XFactorLiveShows";
    public const string SHARE_MY_VIDEO_EMAIL_MESSAGE = "Just had a blast playing around with the FX Star app.  Watch the video I made - it could win me tickets to The X Factor Live Tour!\nTags #fxstar #FXStar";
    public const string SHARE_MY_VIDEO_EMAIL_SUBJECT = "Check out my FX Star video";
    public const string SHARE_MY_VIDEO_SMS_MESSAGE = "Hey check out the video I just made on BriviTix's FX Star app.";
    public const string SHARE_MY_VIDEO_WA_MESSAGE = "Hey check out the video I just made on BriviTix's FX Star app.";

    /// <summary>
    /// The SHARE_VIDEO_ group speaks of a watched video rather than a made one. Here the _FB_ and
    /// _TW_ texts differ, while _SMS_ and _WA_ still match.
    /// </summary>
    public const string SHARE_VIDEO_FB_MESSAGE = "Just watched this epic video on BriviTix's FX Star app. It could win tickets to The X Factor Live Tour! #FXStar #XFactorLiveShows";
    public const string SHARE_VIDEO_TW_MESSAGE = "Just watched this epic video on FX Star. It could win tickets to The X Factor Live Tour! #FXStar #XFactorLiveShows";
    public const string SHARE_VIDEO_EMAIL_MESSAGE = "I just watched this video made on the FX Star app. It could win tickets to The X Factor Live Tour!\nTags #FXStar #XFactorLiveShows";
    public const string SHARE_VIDEO_EMAIL_SUBJECT = "Check out this FX Star video";
    public const string SHARE_VIDEO_SMS_MESSAGE = "Hey check out the video I just watched on BriviTix's FX Star app.";
    public const string SHARE_VIDEO_WA_MESSAGE = "Hey check out the video I just watched on BriviTix's FX Star app.";

    public const string SHARE_LINK_COPY_MSG = "Link copied to clipboard!";
    /// <summary>
    /// Same message as GALLERY_DELETE_DIALOG_MSG, kept under a separate name.
    /// </summary>
    public const string PREVIEW_CANCEL_DIALOG_MSG = "Are you sure you want to delete this video?";
    public const string PREVIEW_CANCEL_DIALOG_YES = "Yes";
    public const string PREVIEW_CANCEL_DIALOG_NO = "No";
 
    public const string GALLERY_MY_VIDEOS_LABEL = "MY VIDEOS";
	public const string GALLERY_LOADING_MSG = "Loading videos...";

	public const string DIALOGUE_OK_BUTTON = "OK";
	public const string DIALOGUE_CANCEL_BUTTON = "Cancel";
	public const string DIALOGUE_ENTER_MOBILE_MSG = "Please enter your email address. We will only use it to contact you about the ticket giveaway.";
	/// <summary>
	/// Despite the MOBILE in the names, the prompt asks for an email address and the _IPHONE5
	/// variant holds identical text; the matching error text below also refers to email.
	/// </summary>
	public const string DIALOGUE_ENTER_MOBILE_MSG_IPHONE5 = "Please enter your email address. We will only use it to contact you about the ticket giveaway.";
    public const string DIALOGUE_BLOCK_SHUTDOWN = "BriviTix's FX Star App has now ended...";
	public const string DIALOGUE_ENTER_MOBILE_ERROR = "Please enter a valid email address";
	public const string DIALOGUE_INTERNET_ERROR_OLD = "Please check your internet connection and try again!";
	public const string DIALOGUE_INTERNET_ERROR_NEW = "The FX Star servers are no longer active. Many features have been disabled, sorry!";

	/// <summary>
	/// A property rather than a const, so the comparison below runs on every read and callers
	/// cannot fold it into other constants.
	/// </summary>
	public static string DIALOGUE_INTERNET_ERROR
	{
		get{
			// Uses local device time: before the fixed cutoff it returns the _OLD connection-check
			// text, and from that moment on the _NEW text saying the servers are no longer active.
			if (System.DateTime.Now >= new System.DateTime(2017,3,20))
				return DIALOGUE_INTERNET_ERROR_NEW;
			else
				return DIALOGUE_INTERNET_ERROR_OLD;
		}
	}

    //More Share
    public const string SHARE_TITLE_TOPPICKS = "Share the video with the world!";
    public const string SHARE_TITLE_MYVIDEO = "Share your video with the world!";

    public const string SHARE_LINK_TITLE_TOPPICKS = "The video link is";
    public const string SHARE_LINK_TITLE_MYVIDEO = "Your video link is";

    /// <summary>
    /// ONTV thanks a user who entered a video; OFFTV nudges one who did not. ENTERED_FOR_TV and
    /// NOT_ENTERED_FOR_TV below are the matching labels.
    /// </summary>
    public const string SHARE_CONFIRMATION_MESSAGE_ONTV = "Thanks for submitting your video – good luck!\nWe’ll be in touch via email if you’re a lucky winner.\nKeep the videos coming to better your chances of winning!";
    public const string SHARE_CONFIRMATION_MESSAGE_OFFTV = "Great video! If you want to be in the running to win 4 tickets to The X Factor Live Tour, simply record another epic video and follow the prompts to enter";

    public const string TV_CTA_TITLE = "Want to win tickets to The X Factor Live Tour?";
    public const string TV_CTA_BODY = "To enter the video you just made into the running to win X Factor Live Tour tickets, simply click ‘Yes’ below and follow the prompts!";

    public const string PRIVACY_POLICY_LINK = "http://www.provider.example/legal/privacy-policy/";

    public const string NOT_ENTERED_FOR_TV = "ENTER";
    public const string ENTERED_FOR_TV = "ENTERED";

	//URLs
	public const string CMS_VERSION_FILTER = "v=" + APP_VERSION + "&ze=" + APP_VERSION;
    public const string CMS_BASE_URL = "https://cms.app.example/";


    /// <summary>
    /// The {0} slot takes an id, so string.Format(CMS_AUDIO_BY_ID, id) yields
    /// "audiotemplates/&lt;id&gt;?v=13&amp;ze=13".
    /// </summary>
    public const string CMS_AUDIO_BY_ID = "audiotemplates/{0}?" + CMS_VERSION_FILTER;
    public const string CMS_AUDIO_LIST = "audiotemplates/?page=-1&" + CMS_VERSION_FILTER ;

    public const string CMS_TEMPLATE_LIST = "videotemplates/?page=-1&" + CMS_VERSION_FILTER;
    public const string CMS_TEMPLATE_BY_ID = "videotemplates/{0}?" + CMS_VERSION_FILTER;

    /// <summary>
    /// The video endpoints carry no version filter; those with {0} take a video id, and the hot
    /// list uses a hot=true query instead of a page value.
    /// </summary>
    public const string CMS_CREATE_VIDEO = "videos/";
    public const string CMS_DELETE_VIDEO = "videos/{0}/remove";
    public const string CMS_EDIT_ONTV = "videos/{0}/ontv";
    public const string CMS_REPORT_VIDEO = "videos/{0}/reports";
    public const string CMS_VIDEO_LIST = "videos/?page=-1";
    public const string CMS_VIDEO_BY_ID = "videos/{0}";
    public const string CMS_VIDEO_LIST_HOT = "videos/?hot=true";


    public const string CMS_VENUE_LIST = "venues?page=-1";

    public const string CMS_GET_VERSIONS = "versions/";
	public const string CMS_DEVICE = "devices/"; 

	/// <summary>
	/// CMS_EXTERNAL_ values are short r/ paths resolved against CMS_BASE_URL, like the iOS store
	/// link above.
	/// </summary>
	public const string CMS_EXTERNAL_APPTIPS = "r/apptips";
	public const string CMS_EXTERNAL_BRIVITIX = "r/N8JoPM";
	public const string CMS_EXTERNAL_TANDC = "r/pVEv8w";
	public const string CMS_EXTERNAL_XFACTOR = "r/FdM0O3";
	/// <summary>
	/// Relative path, joined after CMS_BASE_URL like the rest of the server paths.
	/// </summary>
	public const string CMS_REQUEST_DELETE_TOKEN = "tokens/generate";

	//Other Strings
	public const string MUSIC_ASSETS_PATH = "/MusicAssets";
	public const string TEMPLATE_ASSETS_PATH = "/TemplateAssets";
	public const string VIDEO_ASSETS_PATH = "/VideoAssets";
	public const string MY_VIDEO_ASSETS_PATH = "/MyVideoAssets";
    /// <summary>
    /// Every extension includes its leading dot, so it appends directly to a bare file name.
    /// </summary>
    public const string ASSET_BUNDLE_EXTENSION = ".unityBundle";
	public const string PREFAB_EXTENSION = ".prefab";
	public const string JSON_EXTENSION = ".json";
	public const string VIDEO_MP4_EXTENSION = ".mp4";
	public const string VIDEO_MOV_EXTENSION = ".mov";
	public const string IMAGE_EXTENSION = ".jpeg";
	public const string TIPS_VIDEO_PATH = "local://TipsVideo/tips_video.mp4";
    /// <summary>
    /// Leading slash, like the asset folders, for appending to a base directory.
    /// </summary>
    public const string SAVED_TEMPLATE_ORDER_PATH = "/SavedTemplateOrder.txt";
    public const string SAVED_MUSIC_ORDER_PATH = "/SavedMusicOrder.txt";

	/// <summary>
	/// Colours are #RRGGBBAA strings; every one ends in FF, so all are fully opaque.
	/// </summary>
	public const string THEME_COLOUR_PURPLE = "#7A459AFF";
	public const string THEME_COLOUR_GRAY = "#314046FF";
	public const string THEME_COLOUR_RED = "#F15960FF";
	public const string THEME_COLOUR_LIGHT_GRAY = "#A6A6A6FF";
	public const string THEME_COLOUR_GREEN = "#31AD7FFF";
	public const string THEME_COLOUR_BLUE = "#1459A7FF";
	public const string THEME_COLOUR_WHITE = "#FFFFFFFF";
    public const string THEME_COLOUR_YELLOW = "#FFC752FF";

    /// <summary>
    /// Names of background resources for the info panels: left edge, right edge and middle.
    /// </summary>
    public const string INFO_LEFT_EDGE_BACKGROUND = "info_panels_left_edge_background";
    public const string INFO_RIGHT_EDGE_BACKGROUND = "info_panels_right_edge_background";
    public const string INFO_BACKGROUND = "info_panels_background";
}
