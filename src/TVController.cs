/*
 * Runs the ticket-giveaway modal for a recorded video. ShowTVModal takes the MyVideoData from the
 * notification, blurs the UI and blocks the main canvas's input. The venue popup loads the city
 * list on first use and keeps it cached. Yes asks for contact details and then uploads the video,
 * or only updates the giveaway flag if the video already has a server id. Not now uploads the
 * video without an entry. Every path that reaches the server writes the video's data as JSON,
 * registers it with AssetLoader, and finishes in VidUploadFinished, which clears the loading UI
 * and gives input back to the main canvas.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Calromex;
using UnityEngine;
using UnityEngine.UI;
using Validator = Calromex.Validator;

public class TVController : MonoBehaviour
{
	public GraphicRaycaster uiRaycaster;
	
	public GraphicRaycaster mainuiRaycaster;
	
	/// <summary>
	/// Set by ShowTVModal. Every button handler reads it, so they all assume the modal was opened
	/// first.
	/// </summary>
	private MyVideoData myVideoData;
	
	public GameObject tvView;
	
	public GameObject title;
	
	public GameObject body;
	
	public GameObject cityPopupGO;
	
	public Dropdown cityDropdown;
	
	/// <summary>
	/// The same list object that fills the dropdown, so a dropdown index can be used directly as an
	/// index into it.
	/// </summary>
	private List<CityData> cityList;
	
	public int selectedCityIndex = 0;
	
	public void OnGotCities(Notification noti)
	{
		List<CityData> cities = (List<CityData>)noti.data;
		
		GotCities(cities);
	}

	/// <summary>
	/// cityList takes the reference before the removal below, so it loses the same entry and stays
	/// aligned with the dropdown options.
	/// </summary>
	private void GotCities(List<CityData> cities)
	{
		cityList = cities;

		cityDropdown.ClearOptions();
		
		// A list without that entry, or one already handled, loses nothing.
		cities.Remove(cities.Where(e => e.id == "588612d460786266048b4567").SingleOrDefault());

		cityDropdown.AddOptions(cities.Select(e => new Dropdown.OptionData(e.address)).ToList());
		
		// 10000 is the default when no venue has been saved. The dropdown clamps it to an option, so
		// the saved value decides whether the caption shows the placeholder that YesButtonPressed
		// treats as no venue chosen.
		int savedCity = PlayerPrefs.GetInt("CitySelected", 10000);
		cityDropdown.value = savedCity;
		
		if (savedCity == 10000)
		{
			cityDropdown.captionText.text = "Select a venue";
		}
	}
	
	private void Awake()
	{
		uiRaycaster.enabled = false;
		
		tvView.SetActive(false);
		
		TransitionsManager.Instance.InitFadeObject(tvView, false);
		
		title.GetComponent<Text>().text = "Want to win tickets to The X Factor Live Tour?";
		body.GetComponent<Text>().text = "To enter the video you just made into the running to win X Factor Live Tour tickets, simply click ‘Yes’ below and follow the prompts!";
		
		NotificationCenter.DefaultCenter.AddObserver(this, "ShowTVModal");
	}
	
	private void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this, "ShowTVModal");
	}
	
	private void ShowTVModal(Notification noti)
	{
		// Blocks the screen underneath while the modal is up. VidUploadFinished, or Not now on an
		// already-uploaded video, turns it back on.
		mainuiRaycaster.enabled = false;
		
		myVideoData = (MyVideoData)noti.data;
		
		NotificationCenter.DefaultCenter.PostNotification(this, "StartUICameraBlur");
		
		uiRaycaster.enabled = true;
		
		tvView.SetActive(true);
		
		TransitionsManager.Instance.FadeInObject(tvView, 0, string.Empty, false);
	}
	
	public void HideTVModal()
	{
		NotificationCenter.DefaultCenter.PostNotification(this, "StopUICameraBlur");
		
		// Deactivates the view only after it has fully faded out.
		TransitionsManager.Instance.FadeOutObjectAndDisable(tvView, 0, string.Empty, false);
		uiRaycaster.enabled = false;
	}
	
	public void GoTC()
	{
		NotificationCenter.DefaultCenter.PostNotification(this, "ShowTCModalGallery");
	}
	
	public void YesButtonPressed()
	{
		// Does nothing until a venue has replaced the placeholder caption.
		if(cityDropdown.captionText.text == "Select a venue")
			return;
		
		if (NetworkConnectivity.CheckStatus() == NetworkConnectivity.Status.NoConnection)
		{
			NativeDialogs.Instance.ShowMessageBox(GlobalStrings.DIALOGUE_INTERNET_ERROR, string.Empty, new [] { "OK" }, false, (btn) =>
			{

			});
			
			return;
		}

		string message = "Please enter your email address. We will only use it to contact you about the ticket giveaway.";
		
		if (DeviceHelper.Instance.IsIPhone5Family())
		{
			message = "Please enter your email address. We will only use it to contact you about the ticket giveaway.";
		}
		
		// The prompt is prefilled from the mobileNo preference. Pressing Cancel does nothing.
		NativeDialogs.Instance.ShowPromptMessageBox(string.Empty, message, PlayerPrefs.GetString("mobileNo"), new [] { "OK", "Cancel" }, false, (msg, button) =>
		{
			if (button == "OK")
			{
				// Input that fails the validator shows a message, and dismissing it runs
				// YesButtonPressed again, so the venue and network checks repeat and the prompt
				// reopens.
				if (Validator.IsValidUKPhoneNumber(msg))
				{
					myVideoData.data.userContact = msg;
					myVideoData.data.appearOnTv = true;
					
					// A video with no id has never reached the server, so it must be uploaded.
					// Otherwise only its giveaway status is changed.
					if (string.IsNullOrEmpty(myVideoData.data.id))
					{
						UploadVideo();
					}
					else
					{
						SetTVStatusTrue();
					}
				}
				else
				{
					NativeDialogs.Instance.ShowMessageBox("Please enter a valid email address", string.Empty, new [] { "OK" }, false, (buttonClicked) =>
					{
						YesButtonPressed();
					});
				}
			}
		});
	}
	
	public void NotNowPressed()
	{
		// Falls back to the same city id that GotCities removes from the list.
		if (string.IsNullOrEmpty(myVideoData.data.cityID))
		{
			myVideoData.data.cityID = "588612d460786266048b4567";
		}
		
		if (string.IsNullOrEmpty(myVideoData.data.id))
		{
			if (NetworkConnectivity.CheckStatus() == NetworkConnectivity.Status.NoConnection)
			{
				NativeDialogs.Instance.ShowMessageBox(GlobalStrings.DIALOGUE_INTERNET_ERROR, string.Empty, new [] { "OK" }, false, (btn) =>
				{
					
				});
				
				return;
			}
			
			UploadVideo();
		}
		else
		{
			mainuiRaycaster.enabled = true;
			
			HideTVModal();
		}
	}
	
	private void SetTVStatusTrue()
	{
		NotificationCenter.DefaultCenter.PostNotification(this, "StartLoadingAnimation");
		NotificationCenter.DefaultCenter.PostNotification(this, "DisplayLoadingMessage", "Uploading your video so you can share with friends and family.");
		
		HideTVModal();
		HideCityPopup();
		
		// The callback rewrites the saved JSON, which now carries userContact and appearOnTv.
		// File.WriteAllText throws if the MyVideoAssets/<name> folder does not already exist.
		ContentDownload.Instance.EditOnTvStatus(myVideoData, true, () =>
		                                        {
			string json = JsonConvert.SerializeObject(myVideoData.data);
			
			string path = Application.persistentDataPath + "/MyVideoAssets/";
			
			string fullPath = path + myVideoData.data.name + "/RawJson.json";
			
			File.WriteAllText(fullPath, json);
			
			AssetLoader.Instance.AddNewMyVideo(myVideoData);
			
			VidUploadFinished();
		});
	}
	
	private void UploadVideo()
	{
		NotificationCenter.DefaultCenter.PostNotification(this, "StartLoadingAnimation");
		NotificationCenter.DefaultCenter.PostNotification(this, "DisplayLoadingMessage", "Uploading your video so you can share with friends and family.");
		
		HideTVModal();
		HideCityPopup();
		
		// HideTVModal has just posted StopUICameraBlur, so this restarts the blur behind the
		// loading overlay until VidUploadFinished stops it.
		NotificationCenter.DefaultCenter.PostNotification(this, "StartUICameraBlur");
		
		ContentDownload.Instance.UploadVideo(myVideoData, (id, url) =>
		                                     {
			// The server's id and share URL are stored before serialising, so RawJson.json
			// includes them, and later Yes presses take the status-edit path.
			myVideoData.data.id = id;
			myVideoData.data.shareUrl = url;
			
			string json = JsonConvert.SerializeObject(myVideoData.data);
			
			string path = Application.persistentDataPath + "/MyVideoAssets/";
			
			string fullPath = path + myVideoData.data.name + "/RawJson.json";
			
			File.WriteAllText(fullPath, json);
			
			AssetLoader.Instance.AddNewMyVideo(myVideoData);
			
			VidUploadFinished();
		});
	}
	
	private void VidUploadFinished()
	{
		NotificationCenter.DefaultCenter.PostNotification(this, "StopUICameraBlur");
		
		NotificationCenter.DefaultCenter.PostNotification(this, "StopLoadingAnimation");
		NotificationCenter.DefaultCenter.PostNotification(this, "HideLoadingMessage");
		// Posted last, after the loading UI has been cleared.
		NotificationCenter.DefaultCenter.PostNotification(this, "TVControllerFinished");
		
		mainuiRaycaster.enabled = true;
	}
	
	public void ShowCityPopup()
	{
		if (NetworkConnectivity.CheckStatus() == NetworkConnectivity.Status.NoConnection)
		{
			NativeDialogs.Instance.ShowMessageBox(GlobalStrings.DIALOGUE_INTERNET_ERROR, string.Empty, new [] { "OK" }, false, (btn) =>
			{
				
			});
			
			return;
		}
		
		// On first use, fetches the list, fills the dropdown, then calls itself again. The second
		// call takes the else branch, which stops the loading animation and shows the popup.
		if (cityList == null)
		{
			NotificationCenter.DefaultCenter.PostNotification(this, "StartLoadingAnimation");
			
			ContentDownload.Instance.GetCityList((list) =>
			{
				GotCities(list);
				
				ShowCityPopup();
			});
		}
		else
		{
			NotificationCenter.DefaultCenter.PostNotification(this, "StopLoadingAnimation");
			
			cityPopupGO.SetActive(true);
		}
	}
	
	public void HideCityPopup()
	{
		cityPopupGO.SetActive(false);
	}
	
	public void CitySelectionChanged(int newIndex)
	{
		print("hello");
		selectedCityIndex = newIndex;
		myVideoData.data.cityID = cityList[newIndex].id;
		
		// newIndex indexes the filtered list, so it matches cityList. The index is also saved so
		// GotCities can restore the selection next time.
		NotificationCenter.DefaultCenter.PostNotification(this, "CitySelectionSet", cityList[newIndex].id);
		
		PlayerPrefs.SetInt("CitySelected", newIndex);
	}
}
