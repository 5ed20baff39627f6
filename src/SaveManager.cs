/*
 * Keeps saved progress in static fields: three 24-entry stage status arrays and three unlock
 * flags. LOAD fills them from PlayerPrefs and falls back to a new game when the easy key is
 * missing. SAVE writes every field back, with each array joined by commas. RESET starts over and
 * saves at once. The arrays are null until LOAD or RESET runs, so one of these must come first.
 */
using UnityEngine;

/// <summary>
/// Saved progress. Stage status is "black" (locked), "white" (open), "silver" or "gold"; an unlock
/// status of 1 opens that difficulty.
/// </summary>
public static class SaveManager {
  public static string[] EASY_STAGE_STATUS;
  public static string[] NORMAL_STAGE_STATUS;
  public static string[] HARD_STAGE_STATUS;
  public static int NORMAL_UNLOCK_STATUS;
  public static int HARD_UNLOCK_STATUS;
  public static int ENDLESS_UNLOCK_STATUS;

  public static void SAVE() {
    PlayerPrefs.SetString("EASY_STAGE_STATUS", string.Join(",", EASY_STAGE_STATUS));
    PlayerPrefs.SetString("NORMAL_STAGE_STATUS", string.Join(",", NORMAL_STAGE_STATUS));
    PlayerPrefs.SetString("HARD_STAGE_STATUS", string.Join(",", HARD_STAGE_STATUS));
    PlayerPrefs.SetInt("NORMAL_UNLOCK_STATUS", NORMAL_UNLOCK_STATUS);
    PlayerPrefs.SetInt("HARD_UNLOCK_STATUS", HARD_UNLOCK_STATUS);
    PlayerPrefs.SetInt("ENDLESS_UNLOCK_STATUS", ENDLESS_UNLOCK_STATUS);
  }

  /// <summary>
  /// Without a save, the game starts fresh.
  /// </summary>
  public static void LOAD() {
    // Only the easy key is checked; any other key that is missing reads as empty text, which
    // splits into the one-entry array [""], or as 0.
    if (!PlayerPrefs.HasKey("EASY_STAGE_STATUS")) {
      NewGame();
      return;
    }
    EASY_STAGE_STATUS = PlayerPrefs.GetString("EASY_STAGE_STATUS").Split(',');
    NORMAL_STAGE_STATUS = PlayerPrefs.GetString("NORMAL_STAGE_STATUS").Split(',');
    HARD_STAGE_STATUS = PlayerPrefs.GetString("HARD_STAGE_STATUS").Split(',');
    NORMAL_UNLOCK_STATUS = PlayerPrefs.GetInt("NORMAL_UNLOCK_STATUS");
    HARD_UNLOCK_STATUS = PlayerPrefs.GetInt("HARD_UNLOCK_STATUS");
    ENDLESS_UNLOCK_STATUS = PlayerPrefs.GetInt("ENDLESS_UNLOCK_STATUS");
  }

  public static void RESET() {
    NewGame();
    SAVE();
  }

  /// <summary>
  /// Only easy stage 1 is open.
  /// </summary>
  static void NewGame() {
    EASY_STAGE_STATUS = LockedStages();
    EASY_STAGE_STATUS[0] = "white";
    NORMAL_STAGE_STATUS = LockedStages();
    HARD_STAGE_STATUS = LockedStages();
    NORMAL_UNLOCK_STATUS = 0;
    HARD_UNLOCK_STATUS = 0;
    ENDLESS_UNLOCK_STATUS = 0;
  }

  static string[] LockedStages() {
    // The 24 slots match the 24 stage buttons on the stage select screen.
    string[] status = new string[24];
    for (int i = 0; i < status.Length; i++) {
      status[i] = "black";
    }
    return status;
  }
}
