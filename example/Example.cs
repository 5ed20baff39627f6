// The engine's part: builds the scenes in code, runs the frames, passes typed commands on as
// clicks, taps, swipes and keys, and prints the screen. It holds no game logic.
using System;
using System.Linq;
using System.Text;
using TouchScript.Gestures;
using UnityEngine;

/// <summary>
/// Keeps no state of its own: every command works on the objects the scene builders made, so Boot
/// must run before Run or Show.
/// </summary>
public static class Example {
  /// <summary>
  /// Matches the engine's Time.deltaTime of 1/60 s, so Wait(1f) steps 60 frames and moves Time.time
  /// on by about one second.
  /// </summary>
  const int FRAMES_PER_SECOND = 60;

  /// <summary>Registers the scenes and the Disc prefab, builds the boot scene and runs one second.</summary>
  public static void Boot() {
    // Registering only stores each builder; it runs when StartScene or a pending level load names
    // its scene.
    Application.AddScene("Main", BuildMain);
    Application.AddScene("Title", BuildTitle);
    Application.AddScene("StageSelect", BuildStageSelect);
    Application.AddScene("Game", BuildGame);
    // StartScene destroys every object, kept ones too, and clears hasQuit, so calling Boot again
    // starts over from a fresh Main scene.
    Application.StartScene("Main");
    // This second of frames lets every Start run, Main's included, which loads the save, starts
    // the music and asks the Transition for the Title screen.
    Wait(1f);
  }

  /// <summary>Runs one command; click, tap, swipe and key are followed by one second of frames.</summary>
  public static string Run(string command) {
    // RemoveEmptyEntries lets extra spaces through, e.g. "swipe  2 3  UP" still gives the four
    // words swipe, 2, 3 and UP.
    string[] words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) return string.Empty;
    // Everything after the verb is rejoined with single spaces, so a name with a space such as
    // "Main Menu" reaches GameObject.Find whole.
    string argument = string.Join(" ", words.Skip(1));
    GameObject target = GameObject.Find(argument);
    switch (words[0]) {
      case "show":
        return Show();
      case "wait":
        // The invariant culture makes "0.5" half a second on any locale; text that is not a number
        // throws FormatException out of Run.
        Wait(float.Parse(argument, System.Globalization.CultureInfo.InvariantCulture));
        return string.Empty;
      case "click":
        // Both checks are needed because a name can belong to an object with no tk2dUIItem, e.g.
        // the Logo sprite, and Click would then be called on null.
        if (target == null || target.GetComponent<tk2dUIItem>() == null) return "nothing to click named " + argument + "\n";
        target.GetComponent<tk2dUIItem>().Click();
        break;
      case "tap":
        if (target == null || target.GetComponent<TapGesture>() == null) return "nothing to tap named " + argument + "\n";
        target.GetComponent<TapGesture>().Tap();
        break;
      case "swipe":
        // The length test runs first, so int.Parse never reads a missing column or row; COL and
        // ROW that are not numbers still throw, and DIR must be one word such as UP_RIGHT.
        if (words.Length != 4 || !Swipe(int.Parse(words[1]), int.Parse(words[2]), words[3])) return "no marble there: swipe COL ROW DIR\n";
        break;
      case "key":
        if (argument != "escape") return "only key escape is known\n";
        // The press is only queued and reads as down during the next frame, which the Wait below
        // supplies.
        Input.PressKey(KeyCode.Escape);
        break;
      default:
        return "unknown command: " + words[0] + "\n";
    }
    // Every input command is followed by one second of frames, so the game has reacted before the
    // next command or a show.
    Wait(1f);
    return string.Empty;
  }

  /// <summary>
  /// Counts whole frames while i &lt; seconds * 60: 0.5 gives 30 frames, 0.01 still gives one (0
  /// &lt; 0.6), and zero or a negative gives none. It stops early once Application.Quit has been
  /// called, e.g. after Yes in the quit dialog.
  /// </summary>
  public static void Wait(float seconds) {
    for (int i = 0; i < seconds * FRAMES_PER_SECOND && !Application.hasQuit; i++) {
      Application.Frame();
    }
  }

  /// <summary>
  /// Presses the marble at col, row, pans each leg of direction (e.g. UP_RIGHT) past the spin
  /// tolerance and lets go. False when no marble is there.
  /// </summary>
  public static bool Swipe(int col, int row, string direction) {
    // Matches on the marble's col and row fields, not on its screen position; only one marble is
    // used even if two share a cell.
    Marble marble = UnityEngine.Object.FindObjectsOfType<Marble>().FirstOrDefault(m => m.col == col && m.row == row);
    if (marble == null) return false;
    // The press goes down before any pan, as a finger would touch the marble before moving.
    marble.GetComponent<PressGesture>().Press();
    PanGesture pan = marble.GetComponent<PanGesture>();
    // Each leg is twice the spin tolerance so that it clearly exceeds it, e.g. a tolerance of 20
    // gives legs of 40 units.
    float length = Global.SPIN_TOLERANCE * 2f;
    // UP_RIGHT becomes two Panned events, (0, L) then (L, 0). A leg that is not matched, such as
    // lower-case "up", pans nothing, yet the pan still completes and true is returned.
    foreach (string leg in direction.Split('_')) {
      switch (leg) {
        case "UP": pan.Pan(new Vector3(0f, length)); break;
        case "DOWN": pan.Pan(new Vector3(0f, -length)); break;
        case "RIGHT": pan.Pan(new Vector3(length, 0f)); break;
        case "LEFT": pan.Pan(new Vector3(-length, 0f)); break;
      }
    }
    pan.CompletePan();
    return true;
  }

  /// <summary>
  /// The scene's name, each visible object with its sprite or text, the board top row first, the
  /// snowflakes as one count and the playing sound channels.
  /// </summary>
  public static string Show() {
    var screen = new StringBuilder();
    screen.AppendLine("Scene: " + GameObject.Find("Main").GetComponent<Main>().currentScene);
    foreach (Component c in UnityEngine.Object.FindObjectsOfType<Component>()) {
      // Marbles, their children (such as the Glow sprite) and snowflakes are left out here because
      // the board grid and the snowflake count below report them. && binds before ||, so the last
      // test reads: has a parent and that parent holds a Marble.
      if (c.GetComponent<Marble>() != null || c.GetComponent<Snow>() != null || c.transform.parent != null && c.transform.parent.GetComponent<Marble>() != null) continue;
      // A sprite prints its sprite name plus any turn and grey tint, e.g. the Left arrow, tinted
      // 100/255, prints "Left: left_button (grey)". A text mesh prints its quoted text, and one
      // with empty text, such as a label not yet filled, is left out.
      if (c is tk2dBaseSprite sprite && Visible(c, sprite.color)) {
        screen.AppendLine("  " + c.gameObject.name + ": " + sprite.spriteName + Turned(c) + Tint(sprite.color));
      } else if (c is tk2dTextMesh text && Visible(c, text.color) && text.text != string.Empty) {
        screen.AppendLine("  " + c.gameObject.name + ": \"" + text.text + "\"");
      }
    }
    // The board uses only marbles that pass the same visibility test as the other objects.
    Marble[] board = UnityEngine.Object.FindObjectsOfType<Marble>().Where(m => Visible(m, m.marbleSprite.color)).ToArray();
    if (board.Length > 0) {
      screen.AppendLine("Board:");
      // Rows run from 0 up to the highest row present, so a row with no visible marble prints as
      // an empty line.
      for (int row = 0; row <= board.Max(m => m.row); row++) {
        // Columns are sorted but gaps are closed up, so marbles in columns 0 and 3 print side by
        // side; the grid shows their order, not their exact column.
        var line = board.Where(m => m.row == row).OrderBy(m => m.col).Select(m => m.color);
        screen.AppendLine("  " + string.Join(" ", line));
      }
    }
    // Snowflakes are counted, not listed, and each one needs a tk2dSprite beside its Snow for the
    // colour check.
    int snow = UnityEngine.Object.FindObjectsOfType<Snow>().Count(s => Visible(s, s.GetComponent<tk2dSprite>().color));
    if (snow > 0) screen.AppendLine("Snowflakes: " + snow);
    // isPlaying is true only with a clip, from Play until Stop or until the clip's length has
    // passed unless it loops, so source.clip is set whenever its name is read.
    foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying)) {
      screen.AppendLine("Sound: " + source.clip.name + " (volume " + source.volume + ")");
    }
    return screen.ToString();
  }

  /// <summary>Active, renderer on, alpha above 0 and inside the 540x960 screen around the origin.</summary>
  static bool Visible(Component c, Color color) {
    Vector3 position = c.transform.position;
    MeshRenderer renderer = c.GetComponent<MeshRenderer>();
    // Every component tested must have a MeshRenderer, or renderer is null and this throws. The
    // bounds are half of 540 by 960 with the edges included, so a sprite at (0, 480) counts and
    // one at (0, 481) does not.
    return renderer.enabled && color.a > 0f && Math.Abs(position.x) <= 270f && Math.Abs(position.y) <= 480f;
  }

  /// <summary>
  /// Reads only the z angle, which is kept in 0..360: a turn of -90 prints "(turned 270)", and
  /// exactly 0 prints nothing.
  /// </summary>
  static string Turned(Component c) {
    float angle = c.transform.rotation.eulerAngles.z;
    return angle == 0f ? string.Empty : " (turned " + Math.Round(angle) + ")";
  }

  static string Tint(Color color) {
    // Only red is tested: 100/255 is about 0.39 and prints grey, while full white does not.
    return color.r < 0.5f ? " (grey)" : string.Empty;
  }

  /// <summary>
  /// Builds the scene the others rely on: the SoundManager with its two channel prefabs, the fading
  /// Transition, the Main object and the Disc prefab that is later fetched through Resources.Load.
  /// </summary>
  static void BuildMain() {
    var soundObject = new GameObject("SoundManager");
    SoundManager soundManager = soundObject.AddComponent<SoundManager>();
    soundManager.bgmPrefab = Channel<BGMChannel>("BGM Channel");
    soundManager.sfxPrefab = Channel<SFXChannel>("SFX Channel");
    soundManager.audioPlayer = soundObject.AddComponent<AudioListener>();

    GameObject transition = new GameObject("Transition");
    transition.AddComponent<Transition>();
    tk2dSlicedSprite blackscreen = Sliced("Blackscreen", transition, "blackscreen", 0f, 0f);
    // The blackscreen starts with alpha 0, so Visible skips it and it hides nothing until its
    // alpha rises; its size covers the 540x960 screen.
    blackscreen.color = new Color(1f, 1f, 1f, 0f);
    blackscreen.dimensions = new Vector2(540f, 960f);

    // Main.Start finds SoundManager and Transition by name, so both must exist by the first frame;
    // this builder makes them first.
    new GameObject("Main").AddComponent<Main>();

    GameObject disc = GameObject.Prefab("Disc");
    disc.AddComponent<tk2dSprite>().SetSprite("disc");
    disc.AddComponent<Disc>();
    // Once the prefab is registered, Resources.Load("Prefabs/objects/Disc") returns this object
    // rather than looking for a file.
    Resources.Add("Prefabs/objects/Disc", disc);
  }

  /// <summary>
  /// Gives the channel prefab an AudioSource beside the component of type T and returns that
  /// component.
  /// </summary>
  static T Channel<T>(string name) where T : Component {
    GameObject channel = GameObject.Prefab(name);
    channel.AddComponent<AudioSource>();
    return channel.AddComponent<T>();
  }

  static void BuildTitle() {
    Title title = new GameObject("Title").AddComponent<Title>();
    Sprite("Logo", null, "title_logo", 0f, 300f);
    title.spinningSprite = Sprite("Spinner", null, "title_marble", 0f, 50f);
    title.spinSpeed = 45f;
    title.playButton = Button("Play", null, 0f, -200f);
    title.resetButton = Button("Reset", null, 0f, -330f);
    title._quitConfirmation = Dialog<QuitGameConfirmation>("Quit Confirmation", "QUIT_QUESTION");
    title._resetConfirmation = Dialog<ResetGameConfirmation>("Reset Confirmation", "RESET_QUESTION");
  }

  /// <summary>
  /// Both dialogs name their buttons Yes and No, so names alone cannot tell them apart. The dialog
  /// is deactivated last, so Confirmation.Start, which hooks up the buttons, only runs in the first
  /// frame after Call activates it.
  /// </summary>
  static T Dialog<T>(string name, string questionKey) where T : Confirmation {
    GameObject dialog = new GameObject(name);
    Sliced("Dialog Box", dialog, "dialog_box", 0f, 0f);
    Label("Question", dialog, questionKey, 0f, 60f);
    T confirmation = dialog.AddComponent<T>();
    confirmation.yesButton = Button("Yes", dialog, -100f, -60f);
    confirmation.noButton = Button("No", dialog, 100f, -60f);
    dialog.SetActive(false);
    return confirmation;
  }

  static void BuildStageSelect() {
    StageSelect select = new GameObject("StageSelect").AddComponent<StageSelect>();
    // Main Menu and Back share the position (-170, 420); the four difficulty buttons likewise all
    // sit at the origin.
    select.mainMenuButton = Button("Main Menu", null, -170f, 420f);
    select.backButton = Button("Back", null, -170f, 420f);
    select.difficultyText = Sprite("Difficulty", null, "easy_text", 0f, 250f);
    select.leftArrowButton = Button("Left", null, -200f, 0f);
    // The left arrow starts with a tint of 100/255, which Show reports as grey, and with its
    // collider disabled.
    select.leftArrowButton.GetComponent<tk2dSprite>().color = new Color32(100, 100, 100, 255);
    select.leftArrowButton.GetComponent<BoxCollider>().enabled = false;
    select.rightArrowButton = Button("Right", null, 200f, 0f);
    select.easyButton = Button("Easy", null, 0f, 0f);
    select.normalButton = Button("Normal", null, 0f, 0f);
    select.hardButton = Button("Hard", null, 0f, 0f);
    select.endlessButton = Button("Endless", null, 0f, 0f);

    select.level_lock = Sprite("Lock", null, "level_lock", 0f, 0f);
    select.level_lock.gameObject.SetActive(false);
    select.bubble_text = Sliced("Lock Bubble", null, "bubble", 0f, -200f);
    // Each shadow text is offset (2, -2) from its text and made just before it; the lock bubble
    // and the lock sprite both start inactive.
    select.level_lock_info_shadow = Text("Lock Info Shadow", select.bubble_text.gameObject, 2f, -2f);
    select.level_lock_info = Text("Lock Info", select.bubble_text.gameObject, 0f, 0f);
    select.bubble_text.gameObject.SetActive(false);

    select.stageSprite = new GameObject("Stage Panel");
    // Lays out 24 buttons four to a row, 110 apart, from (-165, 170). For example, i = 5 gives
    // column 1 and row 1, so Stage 6 sits at (-55, 60), and i = 23 puts Stage 24 at (165, -380).
    for (int i = 0; i < 24; i++) {
      tk2dUIItem item = Button("Stage " + (i + 1), select.stageSprite, -165f + (i % 4) * 110f, 170f - (i / 4) * 110f);
      StageSelectButton button = item.gameObject.AddComponent<StageSelectButton>();
      button._button = item.GetComponent<tk2dSprite>();
      button._levelTextShadow = Text("Number Shadow", item.gameObject, 2f, -2f);
      button._levelText = Text("Number", item.gameObject, 0f, 0f);
      // Stage numbers run 1 to 24, while SaveManager's status arrays, also 24 long, are indexed
      // from 0.
      button._stageNumber = i + 1;
    }
  }

  static void BuildGame() {
    Game game = new GameObject("Game").AddComponent<Game>();
    GameObject gameSprite = new GameObject("GameSprite");
    Child("ObjectSprite", gameSprite, 0f, 0f);
    Text("Stage Info", null, 0f, 400f);
    game.pauseButton = Button("Pause", null, 200f, 420f);
    game.restartButton = Button("Restart", null, -200f, 420f);
    game.movesText = Text("Moves", null, -150f, -380f);
    game.bestText = Text("Best", null, 150f, -380f);
    // Loaded from a StageDesign file under Resources beside the program; with no such file Load
    // gives null and the field stays null.
    game.stageDesignXML = Resources.Load("StageDesign") as TextAsset;

    GameObject marble = GameObject.Prefab("Marble");
    Marble marbleScript = marble.AddComponent<Marble>();
    marbleScript.marbleSprite = marble.AddComponent<tk2dSprite>();
    // The Glow sprite is a child of the marble prefab, which is why Show skips the children of
    // marbles.
    marbleScript.brightnessSprite = Sprite("Glow", marble, "marble_glow", 0f, 0f);
    // Swipe drives the Press and Pan gestures; nothing in this class raises Flick.
    marble.AddComponent<PanGesture>();
    marble.AddComponent<PressGesture>();
    marble.AddComponent<FlickGesture>();
    game.marblePrefab = marble;

    GameObject key = GameObject.Prefab("Key");
    key.AddComponent<Key>().keySprite = key.AddComponent<tk2dSprite>();
    game.keyPrefab = key;

    GameObject hint = GameObject.Prefab("Hint");
    hint.AddComponent<tk2dSprite>();
    hint.AddComponent<ColorHint>();
    game.hintPrefab = hint;

    GameObject snow = GameObject.Prefab("Snow");
    snow.AddComponent<tk2dSprite>().SetSprite("snow");
    game.snowPrefab = snow.AddComponent<Snow>();

    GameObject strip = GameObject.Prefab("Goal Strip");
    strip.AddComponent<tk2dSlicedSprite>();
    game.gumPrefab = strip;

    // A full-screen 540x960 white overlay at the origin, not parented to the Game.
    tk2dSlicedSprite brightness = Sliced("BrightnessSprite", null, "white", 0f, 0f);
    brightness.dimensions = new Vector2(540f, 960f);

    // The panels are built after the Game so that each can hold a reference to it, and the Game
    // keeps a reference to each in turn.
    game._stageClear = BuildStageClear(game);
    game._pause = BuildPauseMenu(game);
    game._tutorial = BuildTutorial(game);
  }

  static StageClear BuildStageClear(Game game) {
    GameObject panel = new GameObject("Stage Clear");
    StageClear clear = panel.AddComponent<StageClear>();
    clear._game = game;
    clear.spinSpeed = 30f;
    clear.stageClearUI_1 = Sprite("Clear Board", panel, "stage_clear_board", 0f, 0f).gameObject;
    clear.stageClearUI_2 = Sprite("Clear Ribbon", panel, "stage_clear_ribbon", 0f, 260f).gameObject;
    clear.marbleliciousTitleText = Sprite("Clear Title", panel, "stage_clear_title", 0f, 360f).gameObject;
    clear.shineEffect = Sprite("Shine", panel, "shine", 0f, 120f).gameObject;
    clear.goldMarble = Sprite("Gold Marble", panel, "gold_marble", 0f, 120f).gameObject;
    clear.silverMabrle = Sprite("Silver Marble", panel, "silver_marble", 0f, 120f).gameObject;
    clear.brightnessMarble = Sprite("Medal Glow", panel, "medal_glow", 0f, 120f).gameObject;
    clear.congratulationsSprite = Sprite("Congratulations", panel, "congratulations", 0f, 360f);
    clear.difficultyComplete = Sprite("Difficulty Complete", panel, "difficulty_complete", 0f, 260f);
    clear.modeUnlockInfo = Text("Unlock Info", panel, 0f, -150f);
    clear.menuButton = Button("Menu", panel, -150f, -320f).gameObject;
    clear.restartButton = Button("Replay", panel, 0f, -320f).gameObject;
    clear.nextButton = Button("Next", panel, 150f, -320f).gameObject;
    return clear;
  }

  /// <summary>
  /// Unlike the Stage Clear panel, this one is deactivated at once, so PauseMenu.Start and its
  /// button hooks wait until Call shows it.
  /// </summary>
  static PauseMenu BuildPauseMenu(Game game) {
    GameObject panel = new GameObject("Pause Menu");
    Sliced("Pause Box", panel, "dialog_box", 0f, 0f);
    Label("Pause Title", panel, "PAUSE_TITLE", 0f, 150f);
    PauseMenu pause = panel.AddComponent<PauseMenu>();
    pause._game = game;
    pause.resumeButton = Button("Resume", panel, 0f, 50f);
    pause.musicButton = Button("Music", panel, -80f, -80f);
    pause.soundButton = Button("Sound", panel, 80f, -80f);
    panel.SetActive(false);
    return pause;
  }

  static Tutorial BuildTutorial(Game game) {
    GameObject overlay = new GameObject("Tutorial");
    // A tap command on "Tutorial" reaches this overlay only while it is active and its BoxCollider
    // is enabled.
    overlay.AddComponent<TapGesture>();
    overlay.AddComponent<BoxCollider>();
    Tutorial tutorial = overlay.AddComponent<Tutorial>();
    tutorial._game = game;
    // The script array gets eleven slots, which are left null here.
    tutorial.tutorialScriptAr = new string[11];
    tutorial.r = 51f;
    tutorial.g = 51f;
    tutorial.b = 51f;
    tutorial.bubble_text = Sliced("Tutorial Bubble", overlay, "bubble", 0f, 300f);
    tutorial.tutorialText_shadow = Text("Tutorial Text Shadow", tutorial.bubble_text.gameObject, 2f, -2f);
    tutorial.tutorialText = Text("Tutorial Text", tutorial.bubble_text.gameObject, 0f, 0f);
    tutorial.tapAnywhereText_shadow = Text("Tap Text Shadow", overlay, 2f, -302f);
    tutorial.tapAnywhereText = Text("Tap Text", overlay, 0f, -300f);
    tutorial.tutorialFinger = Sprite("Finger", overlay, "tutorial_finger", -30f, -30f);
    tutorial.tutorialArrow = Sprite("Arrow", overlay, "tutorial_arrow", 0f, 0f);
    tutorial.tutorial8DirectionArrow = Child("Direction Arrows", overlay, 0f, 0f);
    return tutorial;
  }

  /// <summary>
  /// Positions are local: under a parent, (x, y) is relative to it, e.g. Gold Marble at (0, 120)
  /// inside the Stage Clear panel; with no parent the object is a root and local and world
  /// positions are the same.
  /// </summary>
  static GameObject Child(string name, GameObject parent, float x, float y) {
    GameObject child = new GameObject(name);
    child.transform.parent = parent == null ? null : parent.transform;
    child.transform.localPosition = new Vector3(x, y);
    return child;
  }

  static tk2dSprite Sprite(string name, GameObject parent, string spriteName, float x, float y) {
    tk2dSprite sprite = Child(name, parent, x, y).AddComponent<tk2dSprite>();
    sprite.SetSprite(spriteName);
    return sprite;
  }

  static tk2dSlicedSprite Sliced(string name, GameObject parent, string spriteName, float x, float y) {
    tk2dSlicedSprite sprite = Child(name, parent, x, y).AddComponent<tk2dSlicedSprite>();
    sprite.SetSprite(spriteName);
    return sprite;
  }

  static tk2dTextMesh Text(string name, GameObject parent, float x, float y) {
    return Child(name, parent, x, y).AddComponent<tk2dTextMesh>();
  }

  /// <summary>
  /// The text mesh gets a SetTranslationText that holds the key, but no text is set here, so Show
  /// omits the label until its text is filled.
  /// </summary>
  static void Label(string name, GameObject parent, string translationKey, float x, float y) {
    tk2dTextMesh text = Text(name, parent, x, y);
    SetTranslationText label = text.gameObject.AddComponent<SetTranslationText>();
    label.textMesh = text;
    label.translationKey = translationKey;
  }

  /// <summary>
  /// The sprite name comes from the object name: lower-cased, spaces turned to underscores and
  /// "_button" added, so "Main Menu" gives main_menu_button and "Stage 12" gives stage_12_button.
  /// The collider and tk2dUIItem let the click command reach it by name.
  /// </summary>
  static tk2dUIItem Button(string name, GameObject parent, float x, float y) {
    tk2dSprite sprite = Sprite(name, parent, name.ToLowerInvariant().Replace(' ', '_') + "_button", x, y);
    sprite.gameObject.AddComponent<BoxCollider>();
    return sprite.gameObject.AddComponent<tk2dUIItem>();
  }
}
