/*
 * Drives a screen that offers entry into a ticket giveaway. It fills a venue dropdown from a city
 * list, which arrives either by notification or by fetching on demand, and remembers the chosen
 * index in PlayerPrefs. It then prompts for an address in a native dialog. Choices are not
 * returned but broadcast through NotificationCenter as "MobileNumberSet", "AppearOnTVSet" and
 * "CitySelectionSet". Each navigation method registers an observer, fades this object out under
 * the same name, and its handler removes that observer before changing state.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Calromex;

public class AppearOnTVController : MonoBehaviour 
{
	public GameObject title;
	public GameObject body;
	public GameObject cityPopupGO;
	public Dropdown cityDropdown;
	List<CityData> cityList;
	public int selectedCityIndex;

	#region MonoBehaviour Functions

	void Awake()
	{
		// Lets another component push the city list before the popup is ever opened.
		NotificationCenter.DefaultCenter.AddObserver(this, "OnGotCities");

		title.GetComponent<Text>().text = "Want to win tickets to The X Factor Live Tour?";

		body.GetComponent<Text>().text = "To enter the video you just made into the running to win X Factor Live Tour tickets, simply click ‘Yes’ below and follow the prompts!";
		HideCityPopup ();

	}

	#endregion

	#region Notification Handlers
	public void OnGotCities(Notification noti)
	{
		
		// Assumes the notification data is a List<CityData>; any other type throws
		// InvalidCastException.
		List<CityData> cities = (List<CityData>)noti.data;
		GotCities (cities);
	}
	#endregion

	void GotCities (List<CityData> cities)
	{
		// Stores a reference, not a copy, so the Remove below also changes cityList; dropdown
		// indices then line up with cityList indices.
		cityList = cities;
		cityDropdown.ClearOptions ();

		// SingleOrDefault throws if two cities share this id; if none matches, Remove(null) simply
		// returns false.
		cities.Remove (cities.Where (e => e.id == "588612d460786266048b4567").SingleOrDefault ());

		List<Dropdown.OptionData> list = cities.Select (e => new Dropdown.OptionData (e.address)).ToList ();
		cityDropdown.AddOptions (list);
		// 10000 marks "no saved choice"; in that case the caption is replaced with the placeholder
		// that SetToAppearOnTV checks for.
		int savedCity = PlayerPrefs.GetInt ("CitySelected", 10000);
		cityDropdown.value = savedCity;
		if (savedCity == 10000) {
			cityDropdown.captionText.text = "Select a venue";
		}
	}

	public void SetToAppearOnTV()
	{
		// The placeholder caption acts as the "no venue chosen" flag, so nothing happens until a
		// venue is picked.
		if (cityDropdown.captionText.text == "Select a venue") 
		{
			return;
		}

		if(NetworkConnectivity.CheckStatus() == NetworkConnectivity.Status.NoConnection)
		{
			NativeDialogs.Instance.ShowMessageBox(GlobalStrings.DIALOGUE_INTERNET_ERROR, string.Empty, new string[] {"OK"},false,(string btn) =>
			{
			});
		}
		else
		{
			var instruction = "Please enter your email address. We will only use it to contact you about the ticket giveaway.";
			if(DeviceHelper.Instance.IsIPhone5Family()) 
			{
				instruction = "Please enter your email address. We will only use it to contact you about the ticket giveaway.";
			}
			// Prefills the prompt with the stored "mobileNo" value; the callback runs on any
			// button, and Cancel does nothing.
			NativeDialogs.Instance.ShowPromptMessageBox(string.Empty, instruction, PlayerPrefs.GetString("mobileNo"), new string[] {"OK", "Cancel"},false,(string msg, string button)=>
			{
				if(button == "OK")
				{
					// This check accepts an email-shaped string (see Validator), which matches the
					// prompt text; the value is still posted as "MobileNumberSet".
					if(Calromex.Validator.IsValidUKPhoneNumber(msg))
					{
						// Both notifications are posted before leaving the screen, so listeners
						// record the entry before the state changes.
						NotificationCenter.DefaultCenter.PostNotification(this, "MobileNumberSet", msg);
						NotificationCenter.DefaultCenter.PostNotification(this, "AppearOnTVSet", true);
						GoUpload();
						HideCityPopup();
					}
					else
					{
						NativeDialogs.Instance.ShowMessageBox("Please enter a valid email address", string.Empty, new string[] {"OK"},false,(string buttonClicked) =>
						{
							// After the error is dismissed, invalid input restarts the whole flow,
							// including the venue and connectivity checks.
							SetToAppearOnTV();       
						});
					}

				}
			});
		}


	}

	public void NotNowPressed()
	{
		// Declining clears the address and the flag before any navigation happens.
		NotificationCenter.DefaultCenter.PostNotification(this, "MobileNumberSet", string.Empty);
		NotificationCenter.DefaultCenter.PostNotification(this, "AppearOnTVSet", false);


		if(NetworkConnectivity.CheckStatus() == NetworkConnectivity.Status.NoConnection)
		{
			// When offline, "Cancel" still proceeds to upload, while "OK" leaves the user on this
			// screen.
			NativeDialogs.Instance.ShowMessageBox(GlobalStrings.DIALOGUE_INTERNET_ERROR, string.Empty, new string[] {"OK", "Cancel"},false,(string btn) =>
				{
					if(btn == "Cancel")
					{
						GoUpload();
					}
				});

		}
		else
		{
			GoUpload ();
		}
	}

	public void GoUpload()
	{
		// The observer is added before the fade is started with the same name; OnGoUpload removes
		// it again so repeated calls do not stack observers.
		NotificationCenter.DefaultCenter.AddObserver(this, "OnGoUpload");
		TransitionsManager.Instance.FadeOutObject(this.gameObject, 0.0f, "OnGoUpload");
	}

	void OnGoUpload()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this, "OnGoUpload");
		StateMachine.Instance.ChangeState(StateMachine.Instance.Upload);
	}

	public void GoHome()
	{
		NotificationCenter.DefaultCenter.AddObserver(this, "OnGoHome");
		TransitionsManager.Instance.FadeOutObject(this.gameObject, 0.0f, "OnGoHome");
	}

	public void OnGoHome()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this, "OnGoHome");
		StateMachine.Instance.ChangeState(StateMachine.Instance.Home);
	}

	public void GoTC()
	{
		NotificationCenter.DefaultCenter.PostNotification(this, "ShowTCModalPreview");
	}

	public void ShowCityPopup()
	{
		if(NetworkConnectivity.CheckStatus() == NetworkConnectivity.Status.NoConnection)
		{
			NativeDialogs.Instance.ShowMessageBox(GlobalStrings.DIALOGUE_INTERNET_ERROR, string.Empty, new string[] {"OK"},false,(string btn) =>
			{
			});
		}
		else
		{
			// With no list yet, this shows loading feedback, fetches the list and re-enters from
			// the callback, which then takes the else branch to stop the feedback and open the
			// popup.
			if (cityList == null) {
				NotificationCenter.DefaultCenter.PostNotification (this, "StartUICameraBlur");
				NotificationCenter.DefaultCenter.PostNotification (this, "StartLoadingAnimation");
				ContentDownload.Instance.GetCityList (list => {
					GotCities (list);
					ShowCityPopup ();
				});
			} else {
				NotificationCenter.DefaultCenter.PostNotification (this, "StopLoadingAnimation");
				NotificationCenter.DefaultCenter.PostNotification (this, "StopUICameraBlur");
				NotificationCenter.DefaultCenter.PostNotification (this, "HideLoadingMessage");
				cityPopupGO.SetActive (true);
			}
		}
	}

	public void HideCityPopup()
	{
		cityPopupGO.SetActive (false);
	}

	public void CitySelectionChanged(int newIndex)
	{
		selectedCityIndex = newIndex;
		// Indexes cityList directly, so cityList must already be loaded and in dropdown order, as
		// GotCities guarantees.
		NotificationCenter.DefaultCenter.PostNotification(this, "CitySelectionSet", cityList[newIndex].id);
		// GotCities restores this index next time; if the list changes between runs, it may point
		// at a different venue.
		PlayerPrefs.SetInt ("CitySelected", newIndex);
	}

}
