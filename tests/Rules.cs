/*
 * Checks the rules that the job tests rely on against a model of its own. Step and Turned work out
 * where a twist sends each marble, and AssertSolvableEndlessBoard compares a printed endless board
 * with its goals. The facts drive the game through Play's commands or call Disc, Snow and Game
 * directly. They compare the printed board, move count, sounds and saved progress with what the
 * model and the shipped StageDesign.xml predict.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules that the jobs rest on: twists, bounces, goals, medals, unlocks, the disc and the
/// shipped stages.
/// </summary>
public class Rules : Play {
  /// <summary>
  /// Each name is two legs joined by an underscore, one along each axis, so together they cover all
  /// eight ways of turning a 2x2 group.
  /// </summary>
  static readonly string[] Directions = { "RIGHT_DOWN", "RIGHT_UP", "LEFT_DOWN", "LEFT_UP", "UP_RIGHT", "UP_LEFT", "DOWN_RIGHT", "DOWN_LEFT" };

  /// <summary>
  /// Maps a leg to a column and row offset. Rows grow downwards, so UP is -1, and every other leg,
  /// in practice RIGHT, is +1 column.
  /// </summary>
  static (int col, int row) Step(string leg) {
    switch (leg) {
      case "UP": return (0, -1);
      case "DOWN": return (0, 1);
      case "LEFT": return (-1, 0);
      default: return (1, 0);
    }
  }

  /// <summary>
  /// The board after a twist: the pressed marble moves along the first leg, the one there along the
  /// second leg, and so on round the 2x2 group.
  /// </summary>
  internal static string[] Turned(string[] board, int col, int row, string direction) {
    string[][] cells = board.Select(line => line.Split(' ')).ToArray();
    string[][] turned = cells.Select(line => line.ToArray()).ToArray();
    (int col, int row) first = Step(direction.Split('_')[0]), second = Step(direction.Split('_')[1]);
    // Lists the corners in the order the twist visits them: the pressed cell, one step along the
    // first leg, both legs, then one step along the second leg; e.g. (1,1) RIGHT_DOWN gives (1,1),
    // (2,1), (2,2), (1,2).
    var ring = new[] { (col, row), (col + first.col, row + first.row), (col + first.col + second.col, row + first.row + second.row), (col + second.col, row + second.row) };
    for (int i = 0; i < 4; i++) {
      // Each corner's marble goes to the next corner. The arrays are indexed [row][col], and
      // reading from the untouched cells stops a marble from being moved twice.
      turned[ring[(i + 1) % 4].Item2][ring[(i + 1) % 4].Item1] = cells[ring[i].Item2][ring[i].Item1];
    }
    return turned.Select(line => string.Join(" ", line)).ToArray();
  }

  /// <summary>Goal colours all differ and each fills exactly one line.</summary>
  internal static void AssertSolvableEndlessBoard(string screen) {
    string[] board = Board(screen);
    // Substring(12) removes two spaces, "Key: " and "goal_", leaving only the colour.
    string[] keys = screen.Split('\n').Where(line => line.StartsWith("  Key: ")).Select(line => line.Substring(12)).ToArray();
    // Each goal colour is printed as two keys in a row, so every second key is taken.
    string[] goals = keys.Where((key, i) => i % 2 == 0).ToArray();
    Assert.Equal(goals.Length, goals.Distinct().Count());
    // With one goal per row, each colour must fill a row, whose length is the column count;
    // otherwise it must fill a column. E.g. 4 rows of 3 with 4 goals expects each colour 3 times.
    int lineLength = goals.Length == board.Length ? board[0].Split(' ').Length : board.Length;
    var colors = board.SelectMany(line => line.Split(' ')).GroupBy(color => color).ToDictionary(group => group.Key, group => group.Count());
    Assert.Equal(goals.OrderBy(g => g), colors.Keys.OrderBy(c => c));
    Assert.All(colors.Values, count => Assert.Equal(lineLength, count));
  }

  [Fact]
  public void EachOfTheEightDirectionsTurnsItsGroupAndMovesItsMarbles() {
    OpenEasyStage(2);
    string[] board = Board(Example.Show());
    int moves = 0;
    foreach (string direction in Directions) {
      string screen = Do("swipe 1 1 " + direction);
      // The model and the game are stepped together, so each twist is checked against the board
      // the previous twist left.
      board = Turned(board, 1, 1, direction);
      Assert.Equal(board, Board(screen));
      Assert.Equal("  Moves: \"" + ++moves + "\"", Line(screen, "Moves"));
    }
  }

  [Fact]
  public void ASwipeOverTheEdgeShakesTheMarblesOnItsSideAndBouncesBack() {
    OpenEasyStage(2);
    string[] board = Board(Example.Show());
    foreach (string direction in Directions) {
      (int col, int row) first = Step(direction.Split('_')[0]), second = Step(direction.Split('_')[1]);
      foreach (var (blocked, free) in new[] { (first, second), (second, first) }) {
        (int col, int row) pressed = (1 + blocked.col, 1 + blocked.row);
        Example.Swipe(pressed.col, pressed.row, direction);
        Example.Wait(0.05f);
        var moving = Object.FindObjectsOfType<Marble>()
          .Where(m => m.transform.position.x != m.startX || m.transform.position.y != m.startY)
          .Select(m => (m.col, m.row)).OrderBy(p => p).ToArray();
        // After 0.05 s only the pressed marble and its neighbour along the free leg have moved;
        // for (2,1) RIGHT_DOWN these are (2,1) and (2,2).
        Assert.Equal(new[] { pressed, (pressed.col + free.col, pressed.row + free.row) }.OrderBy(p => p), moving);
        // 0.3 s more lets the bounce finish before the next swipe.
        Example.Wait(0.3f);
      }
    }
    string screen = Example.Show();
    Assert.Equal(board, Board(screen));
    Assert.Equal("  Moves: \"0\"", Line(screen, "Moves"));
    // After all sixteen bounces, eight directions times two, every marble is back where it
    // started.
    Assert.All(Object.FindObjectsOfType<Marble>(), m => Assert.Equal((m.startX, m.startY), (m.transform.position.x, m.transform.position.y)));
  }

  [Fact]
  public void ABrokenLineCountsAgainAndOnlyAllLinesClearWithSilverAboveBestKeepingAStoredGold() {
    // A gold is already stored for the third easy stage, so a silver clear must not replace it.
    SaveManager.EASY_STAGE_STATUS[2] = "gold";
    OpenEasyStage(3);
    // Stage id 2 is a row stage, and the check of the top row below depends on that.
    Assert.Equal("row", Stage("easy", 2).GetAttribute("type"));
    OneTwistFromSolved();
    // Four turns of one group bring the board back with its top row whole: the first time it counts,
    // and after it was broken it counts again.
    for (int turn = 1; turn <= 8; turn++) {
      Example.Swipe(0, 0, "RIGHT_DOWN");
      Example.Wait(0.25f);
      // The message names the failing turn. In between the top row is broken, so only every fourth
      // turn is checked.
      if (turn % 4 == 0) Assert.True(Playing("SFX_MARBLE_MATCH"), "match on turn " + turn);
    }
    // After eight turns the board is one twist from solved again, so waiting brings no medal.
    Assert.Null(Line(Do("wait 2"), "Silver Marble"));

    // The ninth move solves the board, and silver is expected for it.
    string clear = Do("swipe 1 1 DOWN_LEFT", "wait 2");
    Assert.Equal("  Silver Marble: silver_marble", Line(clear, "Silver Marble"));
    Assert.Null(Line(clear, "Gold Marble"));
    SaveManager.LOAD();
    Assert.Equal("gold", SaveManager.EASY_STAGE_STATUS[2]);
    Assert.Equal("white", SaveManager.EASY_STAGE_STATUS[3]);
  }

  [Theory]
  [InlineData("easy", "Normal unlocked!")]
  [InlineData("hard", "Endless unlocked!")]
  public void TheLastStageOpensTheNextDifficultyAndGreysNext(string level, string unlocked) {
    if (level == "easy") {
      // Index 23 is stage 24, the last stage of each difficulty.
      SaveManager.EASY_STAGE_STATUS[23] = "white";
      Do("click Play", "click Easy", "click Stage 24");
    } else {
      SaveManager.HARD_UNLOCK_STATUS = 1;
      SaveManager.HARD_STAGE_STATUS[23] = "white";
      // Hard is unlocked for this run only, and two Rights from easy reach it.
      Do("click Play", "click Right", "click Right", "click Hard", "click Stage 24");
    }
    OneTwistFromSolved();
    string clear = Do("swipe 1 1 DOWN_LEFT", "wait 2");
    Assert.Equal("  Unlock Info: \"" + unlocked + "\"", Line(clear, "Unlock Info"));
    Assert.Equal("  Next: next_button (grey)", Line(clear, "Next"));
    // At the last stage Next is greyed out, and clicking it stays on Stage 24.
    Assert.Equal("  Stage Info: \"Stage 24\"", Line(Do("click Next"), "Stage Info"));

    SaveManager.LOAD();
    if (level == "easy") {
      // Clearing the last easy stage opens normal only, and hard stays locked.
      Assert.Equal(1, SaveManager.NORMAL_UNLOCK_STATUS);
      Assert.Equal("white", SaveManager.NORMAL_STAGE_STATUS[0]);
      Assert.Equal(0, SaveManager.HARD_UNLOCK_STATUS);
    } else {
      Assert.Equal(1, SaveManager.ENDLESS_UNLOCK_STATUS);
    }
    Assert.StartsWith("Scene: StageSelect\n", Do("click Menu"));
  }

  [Fact]
  public void TheDiscShowsWhereItIsCalledAndFadesOut() {
    OpenEasyStage(2);
    Disc disc = Object.FindObjectsOfType<Disc>().Single();
    // The disc appears where it is called, is printed 0.2 s later and is gone 0.3 s after that.
    disc.Call(10f, 20f);
    Example.Wait(0.2f);
    string shown = Example.Show();
    Assert.Equal("  Disc: disc", Line(shown, "Disc"));
    Assert.Equal((10f, 20f), (disc.transform.position.x, disc.transform.position.y));
    Assert.Null(Line(Do("wait 0.3"), "Disc"));
  }

  [Fact]
  public void SnowflakesStartAndComeBackAcrossTheWholeWidth() {
    OpenEasyStage(2);
    Snow[] snow = Object.FindObjectsOfType<Snow>();
    foreach (Snow flake in snow) flake.Init(540f, 960f, 0.7f);
    // Flakes must start on both sides of x = 0, so they are spread across the width and not over
    // one half.
    Assert.Contains(snow, flake => flake.transform.position.x < 0f);
    Assert.Contains(snow, flake => flake.transform.position.x > 0f);

    // Every flake is moved to x 0, y -1000, so after one frame each must have been placed again,
    // and they must again fall on both sides.
    foreach (Snow flake in snow) flake.transform.position = new Vector3(0f, -1000f);
    Application.Frame();
    Assert.Contains(snow, flake => flake.transform.position.x < 0f);
    Assert.Contains(snow, flake => flake.transform.position.x > 0f);
  }

  [Fact]
  public void EveryShippedStageFollowsTheRulesAndLoads() {
    XmlElement[] stages = Stages();
    // There are 72 stages, 24 for each of three difficulties, and each difficulty lists ids 0 to
    // 23 in order.
    Assert.Equal(72, stages.Length);
    foreach (string level in new[] { "easy", "normal", "hard" }) {
      Assert.Equal(Enumerable.Range(0, 24).Select(i => i.ToString()), stages.Where(s => s.GetAttribute("level") == level).Select(s => s.GetAttribute("id")));
    }
    foreach (XmlElement stage in stages) {
      int cols = int.Parse(stage.GetAttribute("col")), rows = int.Parse(stage.GetAttribute("row"));
      bool byRow = stage.GetAttribute("type") == "row";
      string[] puzzle = Colors(stage, "puzzle"), goals = Colors(stage, "goal");
      Assert.InRange(cols, 3, 5);
      Assert.InRange(rows, 3, 5);
      Assert.Equal(cols * rows, puzzle.Length);
      // A row stage needs one goal per row and a column stage one per column; e.g. a row stage
      // with 4 columns needs each goal colour exactly 4 times.
      Assert.Equal(byRow ? rows : cols, goals.Length);
      Assert.Equal(goals.Length, goals.Distinct().Count());
      Assert.All(goals, g => Assert.Equal(byRow ? cols : rows, puzzle.Count(color => color == g)));
      // Puzzle colours are listed column by column, so index i is row i % rows and column i /
      // rows, and at least one cell must differ from its line's goal so that no stage starts
      // solved.
      Assert.Contains(Enumerable.Range(0, puzzle.Length), i => puzzle[i] != goals[byRow ? i % rows : i / rows]);
      Assert.InRange(int.Parse(stage.GetAttribute("move")), 1, 30);
    }

    // Normal and hard are unlocked with their first stages open, so every difficulty can be
    // entered from the menu.
    SaveManager.NORMAL_UNLOCK_STATUS = 1;
    SaveManager.HARD_UNLOCK_STATUS = 1;
    SaveManager.NORMAL_STAGE_STATUS[0] = "white";
    SaveManager.HARD_STAGE_STATUS[0] = "white";
    Do("click Play");
    var navigation = new Dictionary<string, string[]> {
      ["easy"] = new[] { "click Easy", "click Stage 1" },
      ["normal"] = new[] { "click Right", "click Normal", "click Stage 1" },
      ["hard"] = new[] { "click Right", "click Right", "click Hard", "click Stage 1" },
    };
    foreach (string level in navigation.Keys) {
      Do(navigation[level]);
      Game game = Find<Game>("Game");
      foreach (XmlElement stage in stages.Where(s => s.GetAttribute("level") == level)) {
        string screen = Example.Show();
        Assert.Equal("  Stage Info: \"Stage " + (int.Parse(stage.GetAttribute("id")) + 1) + "\"", Line(screen, "Stage Info"));
        Assert.Equal(XmlBoard(stage), Board(screen));
        // Stages are stepped in file order, and each Stage Info line is checked against the
        // stage's id plus one.
        game.NextStage();
        Example.Wait(0.5f);
      }
      // The game returns to StageSelect before the clicks for the next difficulty.
      game.BackToMenu();
      Example.Wait(1f);
    }
  }
}
