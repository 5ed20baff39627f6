/*
 * Plays background music and sound effects by handing each request to a pooled channel. An idle
 * channel (isPlaying false) is reused; otherwise a new one is instantiated from the prefab and
 * kept in the pool, which never shrinks. The two mute toggles flip a flag and push Mute or Unmute
 * to every pooled channel. They also set the volume that later Play calls pass on to 0 or 1.
 */
using UnityEngine;
using System.Collections;

public class SoundManager : MonoBehaviour {

  // Central Sound Manager Script

  public BGMChannel bgmPrefab;
  private ArrayList bgmPool;

  public SFXChannel sfxPrefab;
  private ArrayList sfxPool;

  // The Audio Listener that the system is listening in on
  public AudioListener audioPlayer;

  public bool BGMMute;
  public bool SFXMute;

  private float BGMVolume;
  private float SFXVolume;

  // Use this for initialization
  void Start() {
    DontDestroyOnLoad( this );
    BGMMute = false;
    SFXMute = false;
    BGMVolume = 1.0f;
    SFXVolume = 1.0f;
  }

  /// <summary>
  /// Awake creates the pools before any Start runs, so PlayBGM or PlaySFX called from another
  /// object's Start finds them ready.
  /// </summary>
  void Awake() {
    bgmPool = new ArrayList();
    sfxPool = new ArrayList();

    BGMMute = false;
    SFXMute = false;
    BGMVolume = 1.0f;
    SFXVolume = 1.0f;
  }

  // Update is called once per frame
  void Update() {

  }

  public void PlayBGM( string _bgmName, bool _loop = true ) {
    BGMChannel bgmChannel = GenerateBGM();
    bgmChannel.Play( _bgmName, _loop, BGMVolume );
  }

  public void PlaySFX( string _sfxName ) {
    SFXChannel sfxChannel = GenerateSFX();
    sfxChannel.Play( _sfxName, SFXVolume );
  }

  /// <summary>
  /// Stops only the first pooled channel whose bgmName matches, so other channels playing the same
  /// name keep playing.
  /// </summary>
  public void StopBGM( string _bgmName ) {

    foreach ( BGMChannel bgm in bgmPool ) {
      if ( _bgmName == bgm.bgmName ) {
        bgm.Stop();
        break;
      }
    }
  }

  public void MuteBGM() {
    Debug.Log( "BGM MUTE CALLED" );
    BGMMute = !BGMMute;

    Debug.Log( bgmPool.Count );
    foreach ( BGMChannel bgm in bgmPool ) { 
      Debug.Log("FIND BGM IN HERE?");
      if ( BGMMute ) {
        bgm.Mute();
      }
      else {
        bgm.Unmute();
      }
    }

    // Channels started after this call get this volume, so a track played while muted starts at 0.
    if ( BGMMute ) {
      BGMVolume = 0f;
    }
    else {
      BGMVolume = 1f;
    }
  }
  
  public void MuteSFX() {
    SFXMute = !SFXMute;

    foreach ( SFXChannel sfx in sfxPool ) {
      if ( SFXMute ) {
        sfx.Mute();
      }
      else {
        sfx.Unmute();
      }
    }

    if ( SFXMute ) {
      SFXVolume = 0f;
    }
    else {
      SFXVolume = 1f;
    }
  }

  SFXChannel GenerateSFX() {
    SFXChannel sfx = null;
    bool found = false;
    foreach(SFXChannel s in sfxPool) {
      if(s.isPlaying == false) {
        found = true;
        sfx = s;
        break;
      }
    }
    
    if(found == false) {
      sfx = Instantiate(sfxPrefab) as SFXChannel;
      sfxPool.Add(sfx);
    }

    return sfx;
  }
  /// <summary>
  /// This is the same search as GenerateSFX: the first idle channel wins, and the pool only grows.
  /// </summary>
  BGMChannel GenerateBGM() {
    BGMChannel bgm = null;
    bool found = false;
    foreach(BGMChannel s in bgmPool) {
      if(s.isPlaying == false) {
        found = true;
        bgm = s;
        break;
      }
    }
    
    if(found == false) {
      bgm = Instantiate(bgmPrefab) as BGMChannel;
      bgmPool.Add(bgm);
    }

    return bgm;
  }
}
