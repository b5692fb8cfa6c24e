/*
 * Test buttons that step through the music and sound clip arrays and pass each clip to the
 * AudioManager singleton. Music and sounds keep separate indices, which advance before each play
 * and wrap to zero after the last element. The stop methods act on the clip at the current index.
 */
using UnityEngine;


public class AudioManagerTest : MonoBehaviour {

    public AudioClip[] musicClipsList;
    public AudioClip[] soundsClipsList;

    /// <summary>
    /// Starts at 0 but advances before the first play, so the first clip played is index 1. With 3
    /// clips the order is 1, 2, 0, 1. The sound index works the same way.
    /// </summary>
    private int currentMusic = 0;
    private int currentSound = 0;


    public void PlayNextMusic()
    {
        if (currentMusic < musicClipsList.Length - 1)
            currentMusic++;
        else
            currentMusic = 0;

        AudioManager.Instance.PlayMusic(musicClipsList[currentMusic]);
    }

    public void PlayNextMusicLoop()
    {
        if (currentMusic < musicClipsList.Length - 1)
            currentMusic++;
        else
            currentMusic = 0;

        AudioManager.Instance.PlayMusicLoop(musicClipsList[currentMusic]);
    }

    public void StopMusic()
    {
        AudioManager.Instance.StopMusic(musicClipsList[currentMusic]);
    }

    public void StopAllMusic()
    {
        AudioManager.Instance.StopAllMusic();
    }



    public void PlayNextSound()
    {
        if (currentSound < soundsClipsList.Length - 1)
            currentSound++;
        else
            currentSound = 0;

        AudioManager.Instance.PlaySound(soundsClipsList[currentSound]);
    }

    public void PlayNextSoundIsolated()
    {
        if (currentSound < soundsClipsList.Length - 1)
            currentSound++;
        else
            currentSound = 0;

        AudioManager.Instance.PlaySoundIsolated(soundsClipsList[currentSound]);
    }

    public void StopSound()
    {
        AudioManager.Instance.StopSound(soundsClipsList[currentSound]);
    }

    public void StopAllSounds()
    {
        AudioManager.Instance.StopAllSounds();
    }

    public void StopAll()
    {
        AudioManager.Instance.StopAll();
    }
}
