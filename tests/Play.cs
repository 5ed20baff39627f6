using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

// The engine stand-in and Global are one shared state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test boots the example with a save folder of its own and plays through its commands.
/// </summary>
public abstract class Play : IDisposable {
  readonly string data = Path.Combine(Path.GetTempPath(), "marbles-tests-" + Guid.NewGuid().ToString("N"));
  readonly TextWriter console = Console.Out;
  protected readonly StringWriter log = new StringWriter();

  protected Play() {
    Environment.SetEnvironmentVariable("MARBLES_DATA", data);
    Console.SetOut(log);
    Example.Boot();
  }

  public void Dispose() {
    Console.SetOut(console);
    if (Directory.Exists(data)) Directory.Delete(data, true);
  }

  /// <summary>Runs the commands as typed into the example and returns what show prints.</summary>
  protected static string Do(params string[] commands) {
    foreach (string command in commands) Assert.Equal(string.Empty, Example.Run(command));
    return Example.Show();
  }

  /// <summary>The board's rows as show prints them, top row first.</summary>
  protected static string[] Board(string screen) {
    return screen.Split('\n').SkipWhile(line => line != "Board:").Skip(1).TakeWhile(line => line.StartsWith("  ")).Select(line => line.Trim()).ToArray();
  }

  /// <summary>The line show prints for the object name.</summary>
  protected static string Line(string screen, string name) {
    return screen.Split('\n').FirstOrDefault(line => line.StartsWith("  " + name + ": "));
  }

  protected static bool Playing(string clip) {
    return UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(source => source.isPlaying && source.clip.name == clip);
  }

  protected static T Find<T>(string name) where T : Component {
    return GameObject.Find(name).GetComponent<T>();
  }

  /// <summary>Opens the easy stage (1-based) in the save if it is locked and starts it from the Title.</summary>
  protected static string OpenEasyStage(int stage) {
    if (SaveManager.EASY_STAGE_STATUS[stage - 1] == "black") SaveManager.EASY_STAGE_STATUS[stage - 1] = "white";
    return Do("click Play", "click Easy", "click Stage " + stage);
  }

  /// <summary>The stages of the shipped StageDesign.xml.</summary>
  protected static XmlElement[] Stages() {
    var xml = new XmlDocument();
    xml.LoadXml(((TextAsset)Resources.Load("StageDesign")).text);
    return xml.GetElementsByTagName("stage").Cast<XmlElement>().ToArray();
  }

  protected static XmlElement Stage(string level, int id) {
    return Stages().Single(s => s.GetAttribute("level") == level && s.GetAttribute("id") == id.ToString());
  }

  protected static string[] Colors(XmlElement stage, string part) {
    return stage.SelectNodes(part + "/color").Cast<XmlNode>().Select(color => color.InnerText).ToArray();
  }

  /// <summary>The stage's puzzle as show prints a board: top row first, colours listed column by column.</summary>
  protected static string[] XmlBoard(XmlElement stage) {
    int cols = int.Parse(stage.GetAttribute("col")), rows = int.Parse(stage.GetAttribute("row"));
    string[] puzzle = Colors(stage, "puzzle");
    return Enumerable.Range(0, rows).Select(r => string.Join(" ", Enumerable.Range(0, cols).Select(c => puzzle[c * rows + r]))).ToArray();
  }

  /// <summary>Recolours the board from its keys so that the twist DOWN_LEFT on column 1, row 1 solves it.</summary>
  protected static void OneTwistFromSolved() {
    Key[] keys = UnityEngine.Object.FindObjectsOfType<Key>();
    bool rows = keys[0].transform.position.y == keys[1].transform.position.y;
    // That twist carries (1,1) to (1,2), (1,2) to (0,2), (0,2) to (0,1) and (0,1) to (1,1).
    var to = new Dictionary<(int, int), (int, int)> { [(1, 1)] = (1, 2), [(1, 2)] = (0, 2), [(0, 2)] = (0, 1), [(0, 1)] = (1, 1) };
    foreach (Marble marble in UnityEngine.Object.FindObjectsOfType<Marble>()) {
      (int col, int row) = to.TryGetValue((marble.col, marble.row), out var place) ? place : (marble.col, marble.row);
      marble.ChangeColor(keys[2 * (rows ? row : col)].color);
    }
  }
}
