/*
 * Plays the example's jobs from start to finish with Play's helpers. Each fact sends click, key,
 * tap, swipe and wait commands, then reads the printed screen with Line, Lines and Board. It also
 * checks SaveManager's static progress, the console log that Play captures and components found in
 * the scene. Play's constructor boots the example with a new save folder, so a fact that wants
 * other progress edits SaveManager before its first command. Several facts call OneTwistFromSolved
 * to leave a board that the twist DOWN_LEFT at column 1, row 1 completes.
 */
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>
/// One short test a job, played through the example as a player would.
/// </summary>
public class JobTests : Play {
  [Fact]
  public void Start_LoadsTheSaveStartsTheMusicAndFadesIntoTheTitle() {
    // A fresh save has easy stage 1 open (white), easy stage 2 locked (black) and normal not
    // unlocked.
    Assert.Equal("white", SaveManager.EASY_STAGE_STATUS[0]);
    Assert.Equal("black", SaveManager.EASY_STAGE_STATUS[1]);
    Assert.Equal(0, SaveManager.NORMAL_UNLOCK_STATUS);
    // Gold is written to disk and then black is put back in memory only, so a gold read after the
    // second Boot can have come only from the save file.
    SaveManager.EASY_STAGE_STATUS[1] = "gold";
    SaveManager.SAVE();
    SaveManager.EASY_STAGE_STATUS[1] = "black";

    Example.Boot();

    string screen = Example.Show();
    Assert.Equal("gold", SaveManager.EASY_STAGE_STATUS[1]);
    Assert.StartsWith("Scene: Title\n", screen);
    Assert.Contains("  Play: play_button", screen);
    // Line gives null when show prints no Blackscreen line, and the test takes that to mean the
    // fade has finished.
    Assert.Null(Line(screen, "Blackscreen"));
    Assert.Contains("Sound: BGM_MAIN (volume 1)", screen);
  }

  [Fact]
  public void Title_PlayGoesToStageSelectWhileTheCentreSpins() {
    string before = Example.Show();
    // What show prints for the spinner must change over half a second of game time.
    string after = Do("wait 0.5");
    Assert.NotEqual(Line(before, "Spinner"), Line(after, "Spinner"));

    Assert.StartsWith("Scene: StageSelect\n", Do("click Play"));
  }

  [Fact]
  public void Title_ResetAsksFirstAndYesWipesTheProgress() {
    // A stored gold makes the wipe visible: it must survive No and Escape and be gone after Yes.
    SaveManager.EASY_STAGE_STATUS[1] = "gold";
    SaveManager.SAVE();

    Assert.Equal("  Question: \"Reset all progress?\"", Line(Do("click Reset"), "Question"));
    Assert.Null(Line(Do("click No"), "Question"));
    // Escape closes the open question in the same way No does.
    Assert.Null(Line(Do("click Reset", "key escape"), "Question"));
    // LOAD rereads the save file, so this checks what is on disk and not what is in memory.
    SaveManager.LOAD();
    Assert.Equal("gold", SaveManager.EASY_STAGE_STATUS[1]);

    Assert.Null(Line(Do("click Reset", "click Yes"), "Question"));
    // Memory is changed before LOAD, so the expected defaults can come only from the wiped file.
    SaveManager.EASY_STAGE_STATUS[1] = "gold";
    SaveManager.LOAD();
    Assert.Equal("white", SaveManager.EASY_STAGE_STATUS[0]);
    Assert.Equal("black", SaveManager.EASY_STAGE_STATUS[1]);
  }

  [Fact]
  public void Title_EscapeAsksToQuitAndYesQuits() {
    Assert.Equal("  Question: \"Quit the game?\"", Line(Do("key escape"), "Question"));
    Assert.Null(Line(Do("click No"), "Question"));
    // The second escape dismisses the quit question instead of quitting.
    Assert.Null(Line(Do("key escape", "key escape"), "Question"));
    Assert.False(Application.hasQuit);

    Do("key escape", "click Yes");
    Assert.True(Application.hasQuit);
  }

  [Fact]
  public void StageSelect_ArrowsWalkTheDifficultiesAndLockedOnesStayShut() {
    // Normal is unlocked with its first stage open, while hard stays locked as in a fresh save.
    SaveManager.NORMAL_UNLOCK_STATUS = 1;
    SaveManager.NORMAL_STAGE_STATUS[0] = "white";
    string easy = Do("click Play");
    // At the first difficulty the Left arrow is printed greyed out.
    Assert.Equal("  Left: left_button (grey)", Line(easy, "Left"));

    string normal = Do("click Right");
    Assert.Equal("  Normal: normal_button", Line(normal, "Normal"));
    Assert.Null(Line(normal, "Lock"));
    Assert.Equal("  Left: left_button", Line(normal, "Left"));

    string hard = Do("click Right");
    Assert.Equal("  Hard: hard_button (grey)", Line(hard, "Hard"));
    Assert.Equal("  Lock Info: \"Clear normal stage 24 to unlock\"", Line(hard, "Lock Info"));
    // Clicking the greyed Hard opens no stage panel, because no Stage 1 line appears.
    Assert.Null(Line(Do("click Hard"), "Stage 1"));

    // From hard, the first Right reaches endless and the second presses the greyed arrow, so
    // endless must still be shown.
    string endless = Do("click Right", "click Right");
    Assert.Equal("  Endless: endless_button (grey)", Line(endless, "Endless"));
    Assert.Equal("  Right: right_button (grey)", Line(endless, "Right"));
    Assert.Equal("  Lock Info: \"Clear hard stage 24 to unlock\"", Line(endless, "Lock Info"));
    // Clicking the locked Endless leaves the player on StageSelect.
    Assert.StartsWith("Scene: StageSelect\n", Do("click Endless"));

    // Two Lefts return to normal, whose open first stage is printed white in its panel.
    Assert.Equal("  Stage 1: white", Line(Do("click Left", "click Left", "click Normal"), "Stage 1"));
  }

  [Fact]
  public void StageSelect_PanelShowsEachStageAndBackOrEscapeCloseIt() {
    SaveManager.EASY_STAGE_STATUS[1] = "silver";
    SaveManager.EASY_STAGE_STATUS[2] = "gold";
    string panel = Do("click Play", "click Easy");
    Assert.Equal("  Stage 1: white", Line(panel, "Stage 1"));
    Assert.Equal("  Stage 2: silver", Line(panel, "Stage 2"));
    Assert.Equal("  Stage 3: gold", Line(panel, "Stage 3"));
    Assert.Equal("  Stage 4: black", Line(panel, "Stage 4"));
    // The level label shows the number of a stage that has been reached (3 for the gold stage) and
    // nothing for a locked one.
    Assert.Equal("3", Find<StageSelectButton>("Stage 3")._levelText.text);
    Assert.Equal(string.Empty, Find<StageSelectButton>("Stage 4")._levelText.text);
    // While the panel is open, the Main Menu button is not printed.
    Assert.Null(Line(panel, "Main Menu"));

    // Both ways of closing must give the same screen, and each pass reopens the panel so that the
    // next close has a panel to close.
    foreach (string close in new[] { "click Back", "key escape" }) {
      string closed = Do(close);
      Assert.Null(Line(closed, "Stage 1"));
      Assert.Null(Line(closed, "Back"));
      Assert.NotNull(Line(closed, "Main Menu"));
      Assert.StartsWith("Scene: StageSelect\n", closed);
      Do("click Easy");
    }

    // The loop left the panel open, so the first escape closes it and the second leaves
    // StageSelect for the Title.
    Assert.StartsWith("Scene: Title\n", Do("key escape", "key escape"));
    Assert.StartsWith("Scene: Title\n", Do("click Play", "click Main Menu"));
  }

  [Fact]
  public void StageSelect_AnOpenStageStartsTheGameAndALockedOneIgnoresTheTap() {
    // Stage 3 is opened and stage 4 stays black, so a tap on stage 4 must not leave StageSelect.
    SaveManager.EASY_STAGE_STATUS[2] = "white";
    Assert.StartsWith("Scene: StageSelect\n", Do("click Play", "click Easy", "click Stage 4"));

    string game = Do("click Stage 3");
    Assert.StartsWith("Scene: Game\n", game);
    Assert.Equal("  Stage Info: \"Stage 3\"", Line(game, "Stage Info"));
  }

  [Fact]
  public void Game_ReadsTheStageFromStageDesign() {
    // OpenEasyStage counts from 1 while StageDesign ids count from 0, so the second easy stage is
    // the stage with id 1.
    string screen = OpenEasyStage(2);

    XmlElement stage = Stage("easy", 1);
    string[] goals = Colors(stage, "goal");
    Assert.Equal(XmlBoard(stage), Board(screen));
    // Each goal colour is expected as two Key lines in goal order, e.g. goals red and blue give
    // goal_red, goal_red, goal_blue, goal_blue.
    Assert.Equal(goals.SelectMany(g => new[] { "goal_" + g, "goal_" + g }), Lines(screen, "Key"));
    // Only the first word of each Goal Strip line is compared, so anything printed after the
    // sprite name is ignored.
    Assert.Equal(goals.Select(g => g + "_hint"), Lines(screen, "Goal Strip").Select(strip => strip.Split(' ')[0]));
    // The stage's move attribute is shown as the best to beat.
    Assert.Equal("  Best: \"" + stage.GetAttribute("move") + "\"", Line(screen, "Best"));
    Assert.Equal("  Moves: \"0\"", Line(screen, "Moves"));
    Assert.Equal("  Stage Info: \"Stage 2\"", Line(screen, "Stage Info"));
  }

  [Fact]
  public void Game_ATwoLegSwipeTurnsTheGroupAndAStraightOneOrOneOverTheEdgeDoesNot() {
    string[] before = Board(OpenEasyStage(2));

    Assert.True(Example.Swipe(0, 0, "RIGHT_DOWN"));
    Example.Wait(0.1f);
    // One tenth of a second in, the disc line is marked turned, and after one more second the disc
    // is no longer printed.
    Assert.StartsWith("  Disc: disc (turned", Line(Example.Show(), "Disc"));
    string turned = Do("wait 1");
    Assert.Null(Line(turned, "Disc"));
    // Rules.Turned works out the expected board without using the game's code.
    Assert.Equal(Rules.Turned(before, 0, 0, "RIGHT_DOWN"), Board(turned));
    Assert.Equal("  Moves: \"1\"", Line(turned, "Moves"));

    // A one-leg direction is not a twist, and a RIGHT_DOWN twist pressed at column 2 reaches past
    // the edge of this board; neither moves a marble or counts a move.
    string straight = Do("swipe 0 0 RIGHT");
    Assert.Equal(Board(turned), Board(straight));
    string edge = Do("swipe 2 0 RIGHT_DOWN");
    Assert.Equal(Board(turned), Board(edge));
    Assert.Equal("  Moves: \"1\"", Line(edge, "Moves"));
  }

  [Fact]
  public void Game_ClearingShinesThenShowsGoldSavesAndOpensTheNextStage() {
    OpenEasyStage(2);
    // The marbles are recoloured so that a single twist completes every line.
    OneTwistFromSolved();

    Example.Swipe(1, 1, "DOWN_LEFT");
    Example.Wait(0.25f);
    // A quarter second after the winning twist, the match sound plays and every marble's
    // brightness sprite has some opacity, while the board is still printed.
    Assert.True(Playing("SFX_MARBLE_MATCH"));
    Assert.All(Object.FindObjectsOfType<Marble>(), marble => Assert.True(marble.brightnessSprite.color.a > 0f));
    Assert.NotEmpty(Board(Example.Show()));

    // Two more seconds remove the board and show gold, because one move cannot be above a best
    // that the shipped stages keep at 1 or more.
    string clear = Do("wait 2");
    Assert.Empty(Board(clear));
    Assert.Equal("  Gold Marble: gold_marble", Line(clear, "Gold Marble"));
    Assert.Null(Line(clear, "Silver Marble"));
    SaveManager.LOAD();
    Assert.Equal("gold", SaveManager.EASY_STAGE_STATUS[1]);
    // Clearing easy stage 2 opens stage 3 in the save.
    Assert.Equal("white", SaveManager.EASY_STAGE_STATUS[2]);
  }

  [Fact]
  public void StageClear_NextReplayAndMenu() {
    OpenEasyStage(2);
    OneTwistFromSolved();
    Do("swipe 1 1 DOWN_LEFT", "wait 2");

    string next = Do("click Next");
    Assert.Equal("  Stage Info: \"Stage 3\"", Line(next, "Stage Info"));
    Assert.Null(Line(next, "Gold Marble"));
    // The example writes the interstitial ad to the console, which Play redirects into log.
    Assert.Contains("interstitial ad", log.ToString());
    OneTwistFromSolved();
    Do("swipe 1 1 DOWN_LEFT", "wait 2");

    string replay = Do("click Replay");
    Assert.Equal("  Stage Info: \"Stage 3\"", Line(replay, "Stage Info"));
    // Replay deals stage 3's board again, the same board that Next dealt.
    Assert.Equal(Board(next), Board(replay));
    Assert.Equal("  Moves: \"0\"", Line(replay, "Moves"));
    // Splitting on the phrase gives one piece more than the number of times it occurs, so this
    // checks two ads in all: one for Next and one for Replay.
    Assert.Equal(2, log.ToString().Split("interstitial ad").Length - 1);
    OneTwistFromSolved();
    Do("swipe 1 1 DOWN_LEFT", "wait 2");

    Assert.StartsWith("Scene: StageSelect\n", Do("click Menu"));
  }

  [Fact]
  public void Game_RestartPauseAndTheMuteButtons() {
    string start = OpenEasyStage(2);
    // A twist or a bounce cut short by Restart is dropped, and the next twist counts.
    foreach (int col in new[] { 0, 2 }) {
      // No Wait comes before Restart. The pass at column 0 cuts a twist short, and the pass at
      // column 2 cuts short the bounce from the edge.
      Example.Swipe(col, 0, "RIGHT_DOWN");
      string replayed = Do("click Restart", "swipe 0 0 RIGHT_DOWN");
      Assert.Equal(Rules.Turned(Board(start), 0, 0, "RIGHT_DOWN"), Board(replayed));
      Assert.Equal("  Moves: \"1\"", Line(replayed, "Moves"));
    }
    // Restart after a finished twist brings back the first board with zero moves and, as the log
    // shows, an ad.
    string restarted = Do("swipe 0 0 RIGHT_DOWN", "click Restart");
    Assert.Equal(Board(start), Board(restarted));
    Assert.Equal("  Moves: \"0\"", Line(restarted, "Moves"));
    Assert.Contains("interstitial ad", log.ToString());

    string paused = Do("click Pause");
    Assert.Equal("  Pause Title: \"Paused\"", Line(paused, "Pause Title"));
    // While the game is paused, swipes do not reach the board.
    string ignored = Do("swipe 0 0 RIGHT_DOWN");
    Assert.Equal(Board(start), Board(ignored));
    Assert.Contains("Sound: BGM_MAIN (volume 0)", Do("click Music"));
    Assert.Contains("Sound: BGM_MAIN (volume 1)", Do("click Music"));
    // Sound mutes the effects, which is checked after Resume, when a new twist plays on channels
    // at volume zero.
    Do("click Sound");

    string resumed = Do("click Resume");
    Assert.Null(Line(resumed, "Pause Title"));
    Example.Swipe(0, 0, "RIGHT_DOWN");
    Assert.All(Object.FindObjectsOfType<SFXChannel>().Where(channel => channel.isPlaying), channel => Assert.Equal(0f, channel.audio.volume));
    // The muted twist still counts as a move once it finishes.
    Assert.Equal("  Moves: \"1\"", Line(Do("wait 1"), "Moves"));

    // In the game scene, escape opens the pause menu and a second escape closes it.
    Assert.NotNull(Line(Do("key escape"), "Pause Title"));
    Assert.Null(Line(Do("key escape"), "Pause Title"));
  }

  [Fact]
  public void Tutorial_LeadsThroughTheTwoSwipesToTheClear() {
    string first = OpenEasyStage(1);
    Assert.Equal("  Tutorial Text: \"" + Language.Get("TUTORIAL_1") + "\"", Line(first, "Tutorial Text"));
    // Three taps move from the first text to the fourth, and a Restart one second later must
    // rewind the tutorial to its start.
    Assert.Equal("  Tutorial Text: \"" + Language.Get("TUTORIAL_4") + "\"", Line(Do("tap Tutorial", "tap Tutorial", "tap Tutorial"), "Tutorial Text"));
    string restarted = Do("click Restart", "wait 1");
    Assert.Equal("  Tutorial Text: \"" + Language.Get("TUTORIAL_1") + "\"", Line(restarted, "Tutorial Text"));
    Assert.Equal("  Tap Text: \"" + Language.Get("TUTORIAL_TAP_CONTINUE") + "\"", Line(restarted, "Tap Text"));
    // Neither the finger nor the arrow guide is shown at the first text.
    Assert.Null(Line(restarted, "Finger"));
    Assert.Null(Line(restarted, "Arrow"));
    Assert.Equal("  Tutorial Text: \"" + Language.Get("TUTORIAL_2") + "\"", Line(Do("tap Tutorial"), "Tutorial Text"));
    Do("tap Tutorial", "tap Tutorial");

    // At the fourth step, an extra tap and any swipe other than UP_RIGHT at column 0, row 1 are
    // ignored, so both the text and the board stay as they were.
    string ignored = Do("tap Tutorial", "swipe 1 1 UP_RIGHT", "swipe 0 1 DOWN_LEFT");
    Assert.Equal("  Tutorial Text: \"" + Language.Get("TUTORIAL_4") + "\"", Line(ignored, "Tutorial Text"));
    Assert.Equal(Board(first), Board(ignored));

    Assert.Equal("  Tutorial Text: \"" + Language.Get("TUTORIAL_5") + "\"", Line(Do("swipe 0 1 UP_RIGHT"), "Tutorial Text"));
    Assert.Equal("  Tutorial Text: \"" + Language.Get("TUTORIAL_6") + "\"", Line(Do("tap Tutorial"), "Tutorial Text"));
    string solved = Do("swipe 1 1 DOWN_LEFT");
    Assert.Equal("  Tutorial Text: \"" + Language.Get("TUTORIAL_7") + "\"", Line(solved, "Tutorial Text"));
    // The two guided twists leave each row a single colour.
    Assert.Equal(new[] { "red red red", "blue blue blue", "yellow yellow yellow" }, Board(solved));
    Assert.Null(Line(solved, "Gold Marble"));

    // After the remaining taps and two seconds, the gold medal shows, stage 1 is saved as gold and
    // stage 2 is opened.
    string end = Do("tap Tutorial", "tap Tutorial", "tap Tutorial", "tap Tutorial", "wait 2");
    Assert.Equal("  Gold Marble: gold_marble", Line(end, "Gold Marble"));
    Assert.Equal("gold", SaveManager.EASY_STAGE_STATUS[0]);
    Assert.Equal("white", SaveManager.EASY_STAGE_STATUS[1]);
    // Replay starts the tutorial over from its first text.
    Assert.Equal("  Tutorial Text: \"" + Language.Get("TUTORIAL_1") + "\"", Line(Do("click Replay", "wait 1"), "Tutorial Text"));
  }

  [Fact]
  public void Endless_DealsRandomBoardsAndAnotherAfterEachClear() {
    SaveManager.ENDLESS_UNLOCK_STATUS = 1;
    // Endless is unlocked in memory only, and from easy three Rights reach it.
    string screen = Do("click Play", "click Right", "click Right", "click Right", "click Endless");
    Assert.StartsWith("Scene: Game\n", screen);
    // Endless boards have no stored best, so a dash is shown.
    Assert.Equal("  Best: \"-\"", Line(screen, "Best"));
    Rules.AssertSolvableEndlessBoard(screen);

    OneTwistFromSolved();
    // In endless, a clear deals a new board within a second, with no medal and zero moves.
    string next = Do("swipe 1 1 DOWN_LEFT", "wait 1");
    Assert.Null(Line(next, "Gold Marble"));
    Assert.Null(Line(next, "Silver Marble"));
    Assert.Equal("  Moves: \"0\"", Line(next, "Moves"));
    Rules.AssertSolvableEndlessBoard(next);
  }

  [Fact]
  public void SoundManager_ReusesIdleChannelsStopsByNameAndMutesLaterChannels() {
    SoundManager sound = Find<SoundManager>("SoundManager");
    sound.PlaySFX("SFX_BUTTON_TAP");
    sound.PlaySFX("SFX_BUTTON_TAP");
    // Two taps played one after the other overlap, so they need two channels.
    Assert.Equal(2, Object.FindObjectsOfType<SFXChannel>().Length);
    Example.Wait(0.5f);
    sound.PlaySFX("SFX_MARBLE_SPIN");
    // After half a second both taps have ended, so the spin reuses an idle channel and the count
    // stays at two.
    Assert.Equal(2, Object.FindObjectsOfType<SFXChannel>().Length);
    SFXChannel spin = Object.FindObjectsOfType<SFXChannel>().Single(channel => channel.isPlaying);
    Assert.Equal("SFX_MARBLE_SPIN", spin.Add(spin.audio.clip).name);

    sound.MuteSFX();
    sound.PlaySFX("SFX_BUTTON_TAP");
    sound.PlaySFX("SFX_BUTTON_TAP");
    // One channel is playing the spin and one is idle, so the two new taps reuse the idle one and
    // add one more, three in all, and every channel is at volume zero.
    Assert.Equal(3, Object.FindObjectsOfType<SFXChannel>().Length);
    Assert.All(Object.FindObjectsOfType<SFXChannel>(), channel => Assert.Equal(0f, channel.audio.volume));

    sound.MuteBGM();
    sound.PlayBGM("BGM_MAIN");
    // Both BGM channels are silenced by the earlier MuteBGM.
    Assert.Equal(new[] { 0f, 0f }, Object.FindObjectsOfType<BGMChannel>().Select(channel => channel.audio.volume));
    sound.StopBGM("BGM_MAIN");
    // Stopping by name stops the first channel that FindObjectsOfType lists and leaves the second
    // playing.
    Assert.Equal(new[] { false, true }, Object.FindObjectsOfType<BGMChannel>().Select(channel => channel.isPlaying));
  }

  /// <summary>
  /// Returns every matching line cut after its prefix, which is two spaces, the name and ": ", that
  /// is name.Length + 4 characters; e.g. "  Key: goal_red" gives "goal_red".
  /// </summary>
  static string[] Lines(string screen, string name) {
    return screen.Split('\n').Where(line => line.StartsWith("  " + name + ": ")).Select(line => line.Substring(name.Length + 4)).ToArray();
  }
}
