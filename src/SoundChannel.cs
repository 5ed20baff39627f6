using UnityEngine;

public class SoundChannel : MonoBehaviour {

  public bool isActive = false;
  private bool isMute;

  protected float audioVolume = 1f;

  // Use this for initialization
  void Start() {
    // The channel survives scene loads, so pooled channels stay reusable.
    DontDestroyOnLoad( this );
    audioVolume = 1f;
  }

  protected void LoadSound() {
  }

  // Update is called once per frame
  void Update() {

  }
}
