using UnityEngine;

/// <summary>
/// The pause panel, hidden until Call. Resume hides it and lets the Game run again; Music and Sound
/// mute and unmute.
/// </summary>
public class PauseMenu : MonoBehaviour {
  public Game _game;
  public tk2dUIItem resumeButton;
  public tk2dUIItem musicButton;
  public tk2dUIItem soundButton;

  private SoundManager _soundManager;

  void Start() {
    _soundManager = GameObject.Find("SoundManager").GetComponent<SoundManager>();
    resumeButton.OnClick += OnResumeButtonClick;
    musicButton.OnClick += OnMusicButtonClick;
    soundButton.OnClick += OnSoundButtonClick;
  }

  public void Call() {
    gameObject.SetActive(true);
  }

  public void OnResumeButtonClick() {
    gameObject.SetActive(false);
    _game.Resume();
  }

  void OnMusicButtonClick() {
    _soundManager.MuteBGM();
  }

  void OnSoundButtonClick() {
    _soundManager.MuteSFX();
  }
}
