// Stand-in for the localization package behind Language.Get: reads KEY=text lines from
// Resources/Languages/English.txt.
using System.Collections.Generic;
using UnityEngine;

public static class Language {
  static Dictionary<string, string> strings;

  public static string Get(string key) {
    if (strings == null) {
      strings = new Dictionary<string, string>();
      TextAsset file = Resources.Load("Languages/English") as TextAsset;
      foreach (string line in file.text.Split('\n')) {
        string[] pair = line.TrimEnd('\r').Split('=', 2);
        if (pair.Length == 2) strings[pair[0]] = pair[1];
      }
    }
    string text;
    return strings.TryGetValue(key, out text) ? text : key;
  }
}
