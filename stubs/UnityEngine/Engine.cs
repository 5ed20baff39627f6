// Stand-in for the Unity engine (UnityEngine): the frame loop, level loading, input, time, logging,
// resources, sound and saved preferences that the game's scripts use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
  public static class Application {
    static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
    static string pendingLevel;

    public static bool isLoadingLevel { get { return pendingLevel != null; } }

    /// <summary>The stand-in's own: true once Quit was called.</summary>
    public static bool hasQuit { get; private set; }

    public static string persistentDataPath {
      get {
        string path = Environment.GetEnvironmentVariable("MARBLES_DATA");
        return string.IsNullOrEmpty(path) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Marbles") : path;
      }
    }

    /// <summary>At the end of the frame every object not kept is destroyed and the scene is built.</summary>
    public static void LoadLevel(string name) {
      pendingLevel = name;
    }

    public static void Quit() {
      hasQuit = true;
    }

    /// <summary>The stand-in's own: registers the builder that makes the named scene's objects.</summary>
    public static void AddScene(string name, Action builder) {
      builders[name] = builder;
    }

    /// <summary>The stand-in's own: destroys every object, kept ones too, and builds the named scene.</summary>
    public static void StartScene(string name) {
      foreach (GameObject go in GameObject.all.ToArray()) go.Destroy();
      pendingLevel = null;
      hasQuit = false;
      builders[name]();
    }

    /// <summary>
    /// The stand-in's own: runs one frame. Start runs once before a component's first Update, in
    /// the order the objects were made; Update runs on active, enabled components.
    /// </summary>
    public static void Frame() {
      Input.BeginFrame();
      bool started = true;
      while (started) {
        started = false;
        foreach (MonoBehaviour b in Behaviours()) {
          if (b.started || !Live(b)) continue;
          b.started = true;
          b.Invoke("Start");
          started = true;
        }
      }
      foreach (MonoBehaviour b in Behaviours()) {
        if (b.started && Live(b)) b.Invoke("Update");
      }
      Time.time += Time.deltaTime;
      if (pendingLevel != null) {
        foreach (GameObject go in GameObject.all.ToArray()) {
          if (go.inScene && !go.transform.root.gameObject.kept) go.Destroy();
        }
        string level = pendingLevel;
        pendingLevel = null;
        builders[level]();
      }
    }

    static List<MonoBehaviour> Behaviours() {
      return GameObject.all.Where(go => go.inScene).SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
    }

    static bool Live(MonoBehaviour b) {
      return b.enabled && !b.destroyed && b.gameObject.activeInHierarchy;
    }
  }

  public static class Time {
    /// <summary>A frame is 1/60 s.</summary>
    public static float deltaTime = 1f / 60f;
    /// <summary>Seconds since the program started.</summary>
    public static float time;
  }

  public enum KeyCode {
    Escape
  }

  public static class Input {
    static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
    static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

    /// <summary>The stand-in's own: the key reads as down during the next frame.</summary>
    public static void PressKey(KeyCode key) {
      pressed.Add(key);
    }

    internal static void BeginFrame() {
      down.Clear();
      down.UnionWith(pressed);
      pressed.Clear();
    }

    public static bool GetKeyDown(KeyCode key) {
      return down.Contains(key);
    }
  }

  public static class Debug {
    public static void Log(object message) {
      Console.WriteLine(message);
    }
  }

  public class TextAsset : Object {
    public string text;
  }

  public class AudioClip : Object {
    public float length;
  }

  public static class Resources {
    static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>();

    /// <summary>The stand-in's own: Load returns this prefab or asset for the path; null takes it back.</summary>
    public static void Add(string path, Object asset) {
      if (asset == null) prefabs.Remove(path); else prefabs[path] = asset;
    }

    /// <summary>A registered prefab, else a file under Resources/ beside the program, else null.</summary>
    public static Object Load(string path) {
      if (prefabs.TryGetValue(path, out Object prefab)) return prefab;
      string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
      string file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
      if (file == null) return null;
      if (Path.GetExtension(file) == ".wav") {
        return new AudioClip { name = Path.GetFileName(path), length = WavLength(File.ReadAllBytes(file)) };
      }
      return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
    }

    /// <summary>The data chunk's size over the format chunk's bytes per second.</summary>
    static float WavLength(byte[] wav) {
      int bytesPerSecond = 0;
      for (int i = 12; i + 8 <= wav.Length; i += 8 + BitConverter.ToInt32(wav, i + 4)) {
        string chunk = System.Text.Encoding.ASCII.GetString(wav, i, 4);
        if (chunk == "fmt ") bytesPerSecond = BitConverter.ToInt32(wav, i + 16);
        if (chunk == "data") return (float)BitConverter.ToInt32(wav, i + 4) / bytesPerSecond;
      }
      return 0f;
    }
  }

  public class AudioSource : Behaviour {
    public AudioClip clip;
    public float volume = 1f;
    public bool loop;
    float playedAt = -1f;

    public void Play() {
      playedAt = Time.time;
    }

    public void Stop() {
      playedAt = -1f;
    }

    /// <summary>From Play until Stop, or until the clip's length has passed unless it loops.</summary>
    public bool isPlaying {
      get { return clip != null && playedAt >= 0f && (loop || Time.time - playedAt < clip.length); }
    }
  }

  /// <summary>Kept as KEY=value lines in one file in Application.persistentDataPath.</summary>
  public static class PlayerPrefs {
    static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

    static Dictionary<string, string> Read() {
      if (!File.Exists(FilePath)) return new Dictionary<string, string>();
      return File.ReadAllLines(FilePath).Select(line => line.Split('=', 2)).ToDictionary(kv => kv[0], kv => kv[1]);
    }

    public static bool HasKey(string key) {
      return Read().ContainsKey(key);
    }

    public static string GetString(string key) {
      Read().TryGetValue(key, out string value);
      return value ?? string.Empty;
    }

    public static int GetInt(string key) {
      return int.TryParse(GetString(key), out int value) ? value : 0;
    }

    public static void SetString(string key, string value) {
      Dictionary<string, string> prefs = Read();
      prefs[key] = value;
      Directory.CreateDirectory(Application.persistentDataPath);
      File.WriteAllLines(FilePath, prefs.Select(kv => kv.Key + "=" + kv.Value));
    }

    public static void SetInt(string key, int value) {
      SetString(key, value.ToString());
    }
  }
}
