/*
 * Static values shared between screens; StageSelect writes the chosen difficulty into
 * CURRENT_LEVEL.
 */
using UnityEngine;

public static class Global {
  public static string CURRENT_LEVEL = "easy";
  public static int LAST_BACKGROUND_ID = 0;
  public static int CURRENT_STAGE = 0;
  public static float SPIN_TOLERANCE = 8f;
  public static bool PAUSE = false;
}
