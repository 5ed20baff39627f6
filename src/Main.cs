using UnityEngine;

/// <summary>
/// The boot object: it stays across loads, loads the saved progress, starts the music and changes
/// screens through the Transition.
/// </summary>
public class Main : MonoBehaviour {
  public string currentScene;
  public string nextScene;

  private Transition _transition;
  private SoundManager _soundManager;

  void Start() {
    DontDestroyOnLoad(this);
    _transition = GameObject.Find("Transition").GetComponent<Transition>();
    _soundManager = GameObject.Find("SoundManager").GetComponent<SoundManager>();

    SaveManager.LOAD();
    _soundManager.PlayBGM("BGM_MAIN");
    ChangeScreen("Title");
  }

  /// <summary>
  /// The Transition fades to black, loads nextScene and fades back in.
  /// </summary>
  public void ChangeScreen(string _sceneName) {
    nextScene = _sceneName;
    _transition.Call();
  }
}
