/*
 * Base class for screens that caches the objects named Main and SoundManager; overriding Start
 * must call base.Start to fill them.
 */
using UnityEngine;

public class TactictosScreen : MonoBehaviour {
  protected Main _main;
  protected SoundManager _soundManager;

  protected virtual void Start() {
    _main = GameObject.Find("Main").GetComponent<Main>();
    _soundManager = GameObject.Find("SoundManager").GetComponent<SoundManager>();
  }

  protected virtual void Update() {
    // Safety!
    if(Application.isLoadingLevel) return;
  }
}
