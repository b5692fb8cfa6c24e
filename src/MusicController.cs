/*
 * Holds the current song and drives playback through the shared AudioManager in response to
 * notifications. While a song plays, it posts "MusicBeatEvent" each time playback time crosses the
 * next entry in the song's beat times. InitSong must come first, because Play, Stop, Pause and
 * Resume use currentMusic without a null check; only Preview tolerates having no song. isPlaying
 * gates beat detection, so a preview plays the clip without producing beats.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

public class MusicController : MonoBehaviour
{
    MusicData currentMusic;
    /// <summary>
    /// Index of the last beat already posted; -1 means none yet, so the first check is against
    /// index 0.
    /// </summary>
    int previousBeatIndex = -1;
    public AudioMixer mixer;
    bool isPlaying;

    /// <summary>
    /// Subscribing in Awake means notifications that other objects post from their Start are
    /// already received.
    /// </summary>
    void Awake()
    {
        NotificationCenter.DefaultCenter.AddObserver(this, "InitSong");
        NotificationCenter.DefaultCenter.AddObserver(this, "StartSong");
        NotificationCenter.DefaultCenter.AddObserver(this, "StopSong");
        NotificationCenter.DefaultCenter.AddObserver(this, "PauseSong");
        NotificationCenter.DefaultCenter.AddObserver(this, "ResumeSong");
        NotificationCenter.DefaultCenter.AddObserver(this, "PreviewSong");
    }

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this, "InitSong");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "StartSong");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "StopSong");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "PauseSong");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "ResumeSong");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "PreviewSong");
    }

    void InitSong(Notification noti)
    {
        MusicData data = (MusicData) noti.data;
        InitialiseSong(data);
    }

    void StartSong(Notification noti)
    {
        Play();
    }

    void StopSong(Notification noti)
    {
        Stop();
    }

    void PauseSong(Notification noti)
    {
        Pause();
    }

    void ResumeSong(Notification noti)
    {
        Resume();
    }

    void PreviewSong(Notification noti)
    {
        Preview();
    }

    public void InitialiseSong(MusicData data)
    {
        // The old song is stopped before it is replaced.
        if (currentMusic != null)
        {
            DisposeCurrentMusic();
        }

        isPlaying = false;
        currentMusic = data;
    }

    void Preview()
    {
        if (currentMusic != null)
        {
            isPlaying = false;
            AudioManager.Instance.PlayMusic(currentMusic.MusicClip);
        }
    }

    void Play()
    {
        isPlaying = true;
        previousBeatIndex = -1;
        AudioManager.Instance.PlayMusic(currentMusic.MusicClip);
    }

    void Stop()
    {
		print("STOP");
        isPlaying = false;
        AudioManager.Instance.StopMusic(currentMusic.MusicClip);
    }

    void Pause()
    {
		print ("PAUSE");
        isPlaying = false;
        AudioManager.Instance.PauseMusic(currentMusic.MusicClip);
    }

    void Resume()
    {
        isPlaying = true;
        AudioManager.Instance.ResumeMusic(currentMusic.MusicClip);
    }

    void DisposeCurrentMusic()
    {
        if (currentMusic != null)
        {
            Stop();

            currentMusic = null;
        }
    }

    void Update()
    {
        // Beats are tracked only after Play or Resume; Preview, Pause and Stop all clear
        // isPlaying.
        if (this.isPlaying && currentMusic.beatTimes.Any())
        {
            float musicTime = AudioManager.Instance.CurrentTimeInMusic();

            // Readings at or below -0.001 are skipped, so a negative playback time posts no beat.
            if (musicTime > -0.001)
            {
                int nextIndex = previousBeatIndex + 1;

                // Once the last beat has been posted, nothing more is checked.
                if (nextIndex < currentMusic.beatTimes.Count)
                {
                    float nextBeatTime = currentMusic.beatTimes[nextIndex];

                    // At most one beat is posted per frame. With beat times 0.5 and 0.6 and a
                    // frame reading 0.7, index 0 posts on this frame and index 1 on the next.
                    if (musicTime >= nextBeatTime)
                    {
                        NotificationCenter.DefaultCenter.PostNotification(this, "MusicBeatEvent");

                        previousBeatIndex = nextIndex;
                    }
                }
            }
        }
    }
}
