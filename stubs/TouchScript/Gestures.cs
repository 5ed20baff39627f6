// Stand-in for TouchScript's gestures: the example raises them on the object that a touch reaches.
using System;
using UnityEngine;

namespace TouchScript {
  public class TouchEventArgs : EventArgs {
  }
}

namespace TouchScript.Gestures {
  public class PanGesture : MonoBehaviour {
    public event EventHandler<EventArgs> Panned;
    public event EventHandler<EventArgs> PanCompleted;

    public Vector3 LocalDeltaPosition { get; private set; }

    public Vector3 WorldTransformCenter { get { return transform.position; } }

    /// <summary>The stand-in's own: the touch moves by delta since the last pan.</summary>
    public void Pan(Vector3 delta) {
      if (!Touchable()) return;
      LocalDeltaPosition = delta;
      if (Panned != null) Panned(this, EventArgs.Empty);
    }

    /// <summary>The stand-in's own: the touch is lifted.</summary>
    public void CompletePan() {
      if (Touchable() && PanCompleted != null) PanCompleted(this, EventArgs.Empty);
    }
  }

  public class PressGesture : MonoBehaviour {
    public event EventHandler<EventArgs> Pressed;

    /// <summary>The stand-in's own: a touch goes down on the object.</summary>
    public void Press() {
      if (Touchable() && Pressed != null) Pressed(this, EventArgs.Empty);
    }
  }

  public class FlickGesture : MonoBehaviour {
    public event EventHandler<EventArgs> Flicked;
  }

  public class TapGesture : MonoBehaviour {
    public event EventHandler<EventArgs> Tapped;

    /// <summary>The stand-in's own: a tap reaches an active object whose BoxCollider is enabled.</summary>
    public void Tap() {
      if (Touchable() && Tapped != null) Tapped(this, EventArgs.Empty);
    }
  }
}
