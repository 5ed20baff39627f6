/*
 * Fills the required text mesh, and the shadow mesh if one is set, with Language.Get's string for
 * translationKey at start.
 */
using UnityEngine;

public class SetTranslationText : MonoBehaviour {

  public tk2dTextMesh textMesh;
  public tk2dTextMesh textShadowMesh;
  public string translationKey = string.Empty;

  private void Start() {
    textMesh.text = Language.Get(translationKey);
    if (textShadowMesh != null) {
      textShadowMesh.text = Language.Get(translationKey);
    }
  }
}
