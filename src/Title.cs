/*
 * Title screen: Play plays the tap sound and opens the stage select screen, Reset opens the reset
 * confirmation dialog, and a sprite spins the whole time.
 */
using UnityEngine;


public class Title : TactictosScreen {

  public tk2dUIItem resetButton;
  public tk2dUIItem playButton;
  public tk2dSprite spinningSprite;

  public QuitGameConfirmation _quitConfirmation;
  public ResetGameConfirmation _resetConfirmation;

  private bool onQuitConfirmation;
  private bool onResetConfirmation;
  private float rotatePosition;
  public float spinSpeed;
  private int animationState;
  private float timeElapsed;
  private float stateLength;

  void Start() {
    base.Start();
    playButton.OnClick += OnPlayButtonTouch;
    resetButton.OnClick += OnResetButtonTouch;
  }
  
  protected override void Update () {
    base.Update();

    // rotatePosition grows by spinSpeed degrees per second, so the spin rate does not depend on
    // the frame rate.
    rotatePosition += spinSpeed * Time.deltaTime;
    spinningSprite.transform.rotation = Quaternion.Euler(0 , 0, rotatePosition);
    // Escape first closes an open reset dialog; otherwise it opens the quit dialog, or closes the
    // quit dialog if it is already open.
    if (Input.GetKeyDown(KeyCode.Escape)) {
      if(!_quitConfirmation.isActive && _resetConfirmation.isActive) {
        _resetConfirmation.OnNoButtonClick();
      } else if(!_quitConfirmation.isActive) {
        _quitConfirmation.Call();
      } else {
        _quitConfirmation.OnNoButtonClick();
      }
    }
  }

  

  void OnPlayButtonTouch() {
      _soundManager.PlaySFX("SFX_BUTTON_TAP");
      _main.ChangeScreen("StageSelect");
  }

  void OnResetButtonTouch() {
    _soundManager.PlaySFX("SFX_BUTTON_TAP");
    _resetConfirmation.Call();
  }
}
