/*
 * Yes plays the tap sound and quits, which ends the example's frame loop.
 */
using UnityEngine;

public class QuitGameConfirmation : Confirmation {
  protected override void OnYesButtonClick() {
    _soundManager.PlaySFX("SFX_BUTTON_TAP");
    Application.Quit();
  }
}
