/*
 * Plays background music with volume fades and one-shot sound effects through a lazily created
 * singleton that persists across scenes. Music and sounds each draw from their own pool of child
 * AudioSources. A source counts as free once it stops playing, and a pool grows only when every
 * source in it is busy. Each music request fades out all playing music sources before fading a new
 * one in, so the old and new tracks overlap for fadeTime seconds. LeanTween drives both fades and
 * writes the volume on each update.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    // class variables

    public float fadeTime;
    public float soundVolumeMax;
    public float musicVolumeMax;

    AudioMixerGroup mixerGroup;
    /// <summary>
    /// Source that holds the latest music request; StopMusic and StopAllMusic clear it, and
    /// CurrentTimeInMusic reads it.
    /// </summary>
    AudioSource currentMusicSource = null;
    List<AudioSource> musicSourceList;
    List<AudioSource> soundSourceList;

    private static AudioManager instance;

    // class functions

    public static AudioManager Instance
    {
        get
        {
            // Init is called only from this getter, so the source lists and the mixer group exist
            // only when the manager is obtained through Instance.
            if (instance == null)
            {
                GameObject g = new GameObject("AudioManager");
                instance = g.AddComponent<AudioManager>();
                instance.Init();

                // Keeps the manager and its child sources alive across scene loads.
                DontDestroyOnLoad(instance);
            }
            return instance;
        }
    }

    void Init()
    {
        musicSourceList = new List<AudioSource>();
        soundSourceList = new List<AudioSource>();

        // Expects a mixer asset named DelayMixer that Resources can load, with at least one group
        // matching Master; the first match receives every music source.
        mixerGroup = ((AudioMixer)Resources.Load("DelayMixer")).FindMatchingGroups("Master")[0];
        mixerGroup.audioMixer.SetFloat("Delay", 50);

        fadeTime = 0.5f;
        soundVolumeMax = 1f;
        musicVolumeMax = 1f;
    }

    public void PlayMusic(AudioClip audio)
    {
        StopAllMusic();
        // StopAllMusic has only started the fade-outs, so those sources still report playing. With
        // one track playing, this picks or creates a second source, and the two tracks crossfade.
        currentMusicSource = GetMusicAudioSource();
        FadeInAudio(audio, currentMusicSource, false);
    }

    public void PlayMusicLoop(AudioClip audio)
    {
        StopAllMusic();
        currentMusicSource = GetMusicAudioSource();
        FadeInAudio(audio, currentMusicSource, true);
    }

    public void StopMusic(AudioClip audio)
    {
        foreach (AudioSource source in musicSourceList)
        {
            if (source.clip == audio)
            {
                FadeOutAudio(source);
                break;
            }
        }

        // Clips are compared by reference; the current source is forgotten only when it holds this
        // clip.
        if (currentMusicSource != null && currentMusicSource.clip == audio)
            currentMusicSource = null;
    }

    public void StopAllMusic()
    {
        foreach (AudioSource source in musicSourceList)
        {
            // FadeOutAudio skips sources that are not playing, including paused ones, so those
            // keep their clip.
            FadeOutAudio(source);
        }

        currentMusicSource = null;
    }

    public void PauseMusic(AudioClip audio)
    {
        foreach (AudioSource source in musicSourceList)
        {
            if (source.clip == audio)
            {
                // A paused source reports isPlaying false, so the pools treat it as free and a
                // later play request may reuse it.
                source.Pause();
                break;
            }
        }
    }

    public void ResumeMusic(AudioClip audio)
    {
        foreach (AudioSource source in musicSourceList)
        {
            if (source.clip == audio)
            {
                source.UnPause();
                break;
            }
        }
    }

    public void PlaySound(AudioClip audio)
    {
        AudioSource source = GetSoundAudioSource();
        // Sounds start at the full configured volume with no fade, and they are not routed through
        // the mixer group.
        source.volume = soundVolumeMax;
        source.loop = false;
        source.clip = audio;
        source.Play();
    }

    public void PlaySoundIsolated(AudioClip audio)
    {
        // Stopped sources become free, so the PlaySound that follows reuses the first pooled
        // source and the pool does not grow.
        StopAllSounds();
        PlaySound(audio);
    }

    public void StopSound(AudioClip audio)
    {
        foreach (AudioSource source in soundSourceList)
        {
            if (source.clip == audio)
            {
                source.Stop();
                break;
            }
        }
    }

    public void StopAllSounds()
    {
        foreach (AudioSource source in soundSourceList)
        {
            source.Stop();
        }
    }

    public void StopAll()
    {
        StopAllSounds();
        StopAllMusic();
    }

    void FadeInAudio(AudioClip audio, AudioSource source, bool loop, bool paused = false)
    {
        // The tween runs from 0 to musicVolumeMax over fadeTime. The clip is assigned and started
        // in setOnStart, so playback begins when the tween starts, and each update writes the
        // interpolated volume.
        LeanTween.value(gameObject, 0, musicVolumeMax, fadeTime).setOnStart(() =>
        {
            source.loop = loop;
            source.clip = audio;
            // With paused set, UnPause continues from the stored position instead of restarting
            // the clip.
            if (paused)
                source.UnPause();
            else
                source.Play();
        }).setOnUpdate((float v) => 
        {
            source.volume = v; 
        });
    }

    void FadeOutAudio(AudioSource source, bool pause = false)
    {
        if (source.isPlaying)
        {
            // The fade starts from the source's current volume, so a source stopped partway
            // through a fade-in fades from that level down to 0.
            LeanTween.value(gameObject, source.volume, 0, fadeTime).setOnComplete(() =>
            {
                if (pause)
                    source.Pause();
                else
                {
                    // Once the clip is cleared, the clip lookups in StopMusic, PauseMusic and
                    // ResumeMusic no longer find this source.
                    source.Stop();
                    source.clip = null;
                }            
            }).setOnUpdate((float v) => 
            {
                source.volume = v; 
            });
        }
    }

    AudioSource CreateAudioSource()
    {
        GameObject resource = new GameObject("AudioSource");
        AudioSource source = resource.AddComponent<AudioSource>();
        // Parenting the source under the manager gives it the manager's DontDestroyOnLoad
        // lifetime.
        resource.transform.SetParent(gameObject.transform);
        return source;
    }

    AudioSource GetMusicAudioSource()
    {
        AudioSource source = GetNextFreeAudioSource(musicSourceList);

        if (source != null)
        {
            source.outputAudioMixerGroup = mixerGroup;
            // Reused sources are rewound to the start of the clip.
            source.time = 0;
            return source;
        }

        AudioSource newSource = CreateAudioSource();
        newSource.outputAudioMixerGroup = mixerGroup;
        musicSourceList.Add(newSource);
        return newSource;
    }

    AudioSource GetSoundAudioSource()
    {
        AudioSource source = GetNextFreeAudioSource(soundSourceList);
        if (source != null)
            return source;

        AudioSource newSource = CreateAudioSource();
        soundSourceList.Add(newSource);
        return newSource;
    }

    AudioSource GetNextFreeAudioSource(List<AudioSource> sourceList)
    {
        // Returns the first non-playing source in list order, or null when the list is empty or
        // every source is busy.
        foreach (AudioSource source in sourceList)
        {
            if (source.isPlaying == false)
                return source;
        }

        return null;
    }

    public float CurrentTimeInMusic()
    {
        if (currentMusicSource != null)
            return currentMusicSource.time;

        // -1 means no music source is current.
        return -1;
    }
}
