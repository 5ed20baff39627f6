/*
 * Yes plays the tap sound, resets and saves progress, then closes the dialog.
 */
using UnityEngine;

public class ResetGameConfirmation : Confirmation {
  protected override void OnYesButtonClick() {
    _soundManager.PlaySFX("SFX_BUTTON_TAP");
    SaveManager.RESET();
    Hide();
  }
}
