/*
 * Plays background music by name from Resources under Sounds/BGM on the attached AudioSource,
 * looping by default, and keeps the object across scene loads. Play records the name in bgmName,
 * and Mute or Unmute set the volume to 0 or 1.
 */
using UnityEngine;

public class BGMChannel : MonoBehaviour {

  private AudioClip _bgm;
  private float audioVolume = 1;
  public string bgmName;

  void Start() {
    DontDestroyOnLoad (this);
  }

  public void Play(string _bgmName, bool _loop=true, float _volume=1) {
    AudioClip _bgm = Resources.Load("Sounds/BGM/" + _bgmName) as AudioClip;
    audio.clip = _bgm;
    audio.loop = _loop;
    audio.volume = audioVolume = _volume ;
    audio.Play();
    bgmName = _bgmName;
  }

  public void Stop() {
    audio.Stop();
  }

  public bool isPlaying {
    get { return audio.isPlaying; }
  }

  public void Mute() {
    audio.volume = audioVolume = 0f;
    Debug.Log("BGM MUTE!");
  }

  public void Unmute() {
    audio.volume = audioVolume = 1f;
    Debug.Log("BGM UNMUTE?");
  }
}
