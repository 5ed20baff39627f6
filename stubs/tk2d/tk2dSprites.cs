// Stand-in for 2D Toolkit (tk2d): sprites, sliced sprites, text meshes and UI items keep what the
// game's scripts set on them; nothing is drawn.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class tk2dBaseSprite : MonoBehaviour {
  /// <summary>The name last given to SetSprite.</summary>
  public string spriteName;
  public Color color = new Color(1f, 1f, 1f, 1f);
  public Vector3 scale = new Vector3(1f, 1f, 1f);

  public void SetSprite(string name) {
    spriteName = name;
  }
}

public class tk2dSprite : tk2dBaseSprite {
}

public class tk2dSlicedSprite : tk2dBaseSprite {
  public Vector2 dimensions;
}

[RequireComponent(typeof(MeshRenderer))]
public class tk2dTextMesh : MonoBehaviour {
  public string text = string.Empty;
  public Color color = new Color(1f, 1f, 1f, 1f);
}

public class tk2dUIItem : MonoBehaviour {
  public event System.Action OnClick;

  /// <summary>The stand-in's own: a click reaches an active item whose BoxCollider, if any, is enabled.</summary>
  public void Click() {
    if (Touchable() && OnClick != null) OnClick();
  }
}
