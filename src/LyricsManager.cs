/*
 * Shows song lyrics one phrase at a time, driven by notifications. InitSong hands the phrase list
 * to PlayLyrics. StartSong, PauseSong and ResumeSong flip isPlaying, and StopSong resets
 * everything. Each frame Update compares AudioManager's music time with the current phrase: at its
 * start it spawns a text item, and at its end it clears the items and moves to the next phrase one
 * frame later. currentIndex, hasStarted and hasEnded are shared by Update and the two coroutines.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class LyricsManager : MonoBehaviour 
{	
	List<MusicData.PhrasesJSON> lyricList;
	static LyricsManager instance;
	private int currentIndex;
	private bool isPlaying;
	private bool hasStarted;
	private bool hasEnded;
	
	void Awake() 
	{
		// Starts hidden; ShowLyrics and HideLyrics fade it in and out.
		TransitionsManager.Instance.InitFadeObject(this.gameObject, false);
		NotificationCenter.DefaultCenter.AddObserver(this, "InitSong");
		NotificationCenter.DefaultCenter.AddObserver(this, "StartSong");
		NotificationCenter.DefaultCenter.AddObserver(this, "StopSong");
		NotificationCenter.DefaultCenter.AddObserver(this, "PauseSong");
		NotificationCenter.DefaultCenter.AddObserver(this, "ResumeSong");
		NotificationCenter.DefaultCenter.AddObserver(this, "ShowLyrics");
		NotificationCenter.DefaultCenter.AddObserver(this, "HideLyrics");
	}

	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this, "InitSong");
		NotificationCenter.DefaultCenter.RemoveObserver(this, "StartSong");
		NotificationCenter.DefaultCenter.RemoveObserver(this, "StopSong");
		NotificationCenter.DefaultCenter.RemoveObserver(this, "PauseSong");
		NotificationCenter.DefaultCenter.RemoveObserver(this, "ResumeSong");
		NotificationCenter.DefaultCenter.RemoveObserver(this, "ShowLyrics");
		NotificationCenter.DefaultCenter.RemoveObserver(this, "HideLyrics");
	}
	
	private void InitSong(Notification noti) 
	{
		MusicData data = (MusicData)noti.data;
		PlayLyrics(data.lyricList);
	}

	private void StartSong(Notification noti) 
	{
		this.Play();
	}

	private void StopSong(Notification noti) 
	{
		this.Stop();
	}

	private void PauseSong(Notification noti) 
	{
		this.Pause();
	}

	private void ResumeSong(Notification noti) 
	{
		this.Resume();
	}

	private void ShowLyrics(Notification noti) 
	{
        TransitionsManager.Instance.FadeInObject(this.gameObject, 0.0f, string.Empty);
	}

	private void HideLyrics(Notification noti) 
	{
        TransitionsManager.Instance.FadeOutObject(this.gameObject, 0.0f, string.Empty);
	}
	
	private void Update() 
	{
		if(isPlaying) 
		{
			float time = AudioManager.Instance.CurrentTimeInMusic();
			// Indexes lyricList directly, so a phrase list must be set through InitSong or
			// PlayLyrics before play starts.
			float start = this.lyricList[this.currentIndex].start;	
			float end = this.lyricList[this.currentIndex].end;
			// Example: a phrase with start 2.0 and end 4.5 appears on the first frame where time
			// reaches 2.0 and is cleared on the first frame where time reaches 4.5.
			if(hasStarted == false) 
			{
				if(time >= start) 
				{
					StartCurrent();
				}
			} 
			else 
			{
				if(hasEnded == false && time >= end) 
				{
					EndCurrent();
				}
			}
		}
	}
	
	public void PlayLyrics(List<MusicData.PhrasesJSON> lyricList) 
	{
		// Play stays off until the next StartSong; ResetAll clears old items and rewinds the index
		// a frame later.
		isPlaying = false;
		this.lyricList = lyricList;
		this.StartCoroutine(ResetAll());
	}

	public void Play() 
	{
		this.isPlaying = true;
	}

	public void Pause() 
	{
		this.isPlaying = false;
	}

	public void Resume() 
	{
		this.isPlaying = true;
	}

	public void Stop() 
	{
		isPlaying = false;
		this.StartCoroutine(ResetAll());
	}
	
	private void StartCurrent() 
	{
		hasStarted = true;
		// The prefab is loaded by name from Resources for every phrase, then given a zero local
		// transform.
		GameObject item = (GameObject)Instantiate(Resources.Load("LyricsItem"), Vector3.zero, Quaternion.identity);
		item.transform.SetParent(this.gameObject.transform);
		item.transform.localPosition  = new Vector3(0,0,0);
		item.transform.localEulerAngles  = new Vector3(0,0,0);
		item.transform.localScale  = new Vector3(1,1,1);
		item.GetComponent<Text>().text = lyricList[currentIndex].line;
		RectTransform rt = item.GetComponent<RectTransform>();
		RectTransform parentRt = this.gameObject.transform.GetComponent<RectTransform>();
		rt.anchoredPosition = new Vector2(0.0f, 0.0f);
		// Stretches the item to the parent's width at a height of 130, with horizontal offsets
		// zeroed.
		rt.sizeDelta = new Vector2(parentRt.rect.width, 130.0f);
		rt.offsetMin = new Vector2(0,rt.offsetMin.y);
		rt.offsetMax = new Vector2(0,rt.offsetMax.y);
		item.GetComponent<Text>().text = lyricList[currentIndex].line;
	}
	
	private void EndCurrent() 
	{
		hasEnded = true;
		this.StartCoroutine(GetNext());
	}
	
	private IEnumerator GetNext() 
	{
		int count = GetItemCount();
		if(count > 0)
		{
			// Destroy is deferred to the end of the frame, so GetChild indexes stay valid while
			// this loop runs.
			for( int c = 0; c < count; ++c )
			{
				GameObject item = GetItem( c );
				GameObject.Destroy(item);
				item = null;
			}
		}
		// Waits one frame for the items to be destroyed; both flags stay true meanwhile, so Update
		// does nothing.
		yield return 0;
		// On the last phrase the index does not advance and both flags stay true, so Update stays
		// idle until a reset. With 3 phrases, nothing happens after index 2 ends.
		if(currentIndex < lyricList.Count - 1) 
		{
			currentIndex++;
			hasStarted = false;
			hasEnded = false;
		}

	}
	
	private IEnumerator ResetAll() 
	{
		int count = GetItemCount();
		if(count > 0)
		{
			for( int c = 0; c < count; ++c )
			{
				GameObject item = GetItem( c );
				GameObject.Destroy(item);
				item = null;
			}
		}
		// Same deferred-destroy wait as GetNext before rewinding to the first phrase.
		yield return 0;
		currentIndex = 0;
		hasStarted = false;
		hasEnded = false;
	}

	private GameObject GetItem(int i)
	{
		return this.gameObject.transform.GetChild(i).gameObject;
	}

	private int GetItemCount()
	{
		return this.gameObject.transform.childCount;
	}
}
