using UnityEngine;

/// <summary>
/// A yes/no dialog, hidden until Call. No hides it again; each dialog says what Yes does.
/// </summary>
public abstract class Confirmation : MonoBehaviour {
  public tk2dUIItem yesButton;
  public tk2dUIItem noButton;

  [HideInInspector]
  public bool isActive;

  protected SoundManager _soundManager;

  void Start() {
    _soundManager = GameObject.Find("SoundManager").GetComponent<SoundManager>();
    yesButton.OnClick += OnYesButtonClick;
    noButton.OnClick += OnNoButtonClick;
  }

  public void Call() {
    isActive = true;
    gameObject.SetActive(true);
  }

  public void OnNoButtonClick() {
    _soundManager.PlaySFX("SFX_BUTTON_TAP");
    Hide();
  }

  protected void Hide() {
    isActive = false;
    gameObject.SetActive(false);
  }

  protected abstract void OnYesButtonClick();
}
