/*
 * Plays one sound effect at a time by name from Resources under Sounds/SFX on the attached
 * AudioSource, replacing the current clip, and keeps the object across scene loads. Add loads a
 * clip from that folder using the given clip's name.
 */
using UnityEngine;

public class SFXChannel : MonoBehaviour {

  private AudioClip _sfx;
  private float audioVolume = 1;

  void Start() {
    DontDestroyOnLoad (this);
  }

  public AudioClip Add(AudioClip _sfxName){
    return Resources.Load("Sounds/SFX/" + _sfxName.name) as AudioClip;
  }

  public void Play(string _sfxName, float _volume) {
    AudioClip _sfx = Resources.Load("Sounds/SFX/" + _sfxName) as AudioClip;
    audio.clip = _sfx;
    audio.volume = audioVolume = _volume ;
    audio.Play();
  }

  public bool isPlaying {
    get { return audio.isPlaying; }
  }

  public void Mute() {
    audio.volume = audioVolume = 0f;
  }

  public void Unmute() {
    audio.volume = audioVolume = 1f;
  }
}
