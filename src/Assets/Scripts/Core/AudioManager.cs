using UnityEngine;
using UnityEngine.Audio;

// Plays the game's sounds and music by name through the mixer (no audio device here: the sounds are silent).
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    public AudioMixer masterMixer = new AudioMixer();
    public string musicMixerVolumeName = "MusicVolume";
    public string sfxMixerVolumeName = "SFXVolume";

    void Awake()
    {
        Instance = this;
    }

    public static AudioHandle PlaySound(string name)
    {
        return new AudioHandle();
    }

    public static AudioHandle PlaySound(string name, float volume, float pitch)
    {
        return new AudioHandle();
    }

    public static void PlaySoundDelayed(string name, float delay)
    {
    }

    public static void PlayMusic(string name)
    {
    }

    public static void MuteMusic(bool mute)
    {
    }

    public void StopAll()
    {
    }

    public void PauseAll()
    {
    }

    public void UnPauseAll()
    {
    }

    public void SetMusicVolume(float volume)
    {
        masterMixer.SetFloat(musicMixerVolumeName, Mathf.Lerp(-80f, 0f, volume));
    }

    public void SetSFXVolume(float volume)
    {
        masterMixer.SetFloat(sfxMixerVolumeName, Mathf.Lerp(-80f, 0f, volume));
    }
}
