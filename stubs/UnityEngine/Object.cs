// Stand-in for the Unity engine (UnityEngine): objects, components, transforms and the Awake,
// Start and Update calls, as Unity 4 behaves where the game's scripts depend on it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine {
  /// <summary>
  /// Every instance field down the class chain is copied here, private and unserialized ones
  /// included, whereas Unity's Instantiate copies only serialized fields.
  /// </summary>
  public class Object {
    public string name;

    /// <summary>
    /// Copies the GameObject (or the component's GameObject) with its children and components;
    /// references inside the copied tree point at the copies. Returns the copy of original.
    /// </summary>
    public static Object Instantiate(Object original) {
      GameObject source = original as GameObject ?? ((Component)original).gameObject;
      var map = new Dictionary<Object, Object>();
      GameObject copy = source.CopyTree(map);
      foreach (var pair in map) {
        if (pair.Key is Component from && !(from is Transform)) {
          CopyFields(from, (Component)pair.Value, map);
        }
      }
      copy.Awaken();
      return map[original];
    }

    static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
      for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType) {
        foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
          if (typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;
          object value = field.GetValue(from);
          if (value is Object o && map.TryGetValue(o, out Object mapped)) {
            value = mapped;
          } else if (value is Array array) {
            value = array.Clone();
          }
          field.SetValue(to, value);
        }
      }
    }

    /// <summary>The components of type T on the active objects of the scene and the kept ones.</summary>
    public static T[] FindObjectsOfType<T>() where T : Component {
      return GameObject.all.Where(go => go.inScene && go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToArray();
    }

    public static void DontDestroyOnLoad(Object target) {
      GameObject go = target as GameObject ?? ((Component)target).gameObject;
      go.transform.root.gameObject.kept = true;
    }
  }

  public sealed class GameObject : Object {
    internal static readonly List<GameObject> all = new List<GameObject>();
    internal readonly List<Component> components = new List<Component>();
    internal bool kept;
    bool isPrefab;
    bool active = true;

    public Transform transform { get; private set; }

    public GameObject gameObject { get { return this; } }

    public GameObject(string name) {
      this.name = name;
      transform = new Transform();
      transform.gameObject = this;
      components.Add(transform);
      all.Add(this);
    }

    /// <summary>The stand-in's own: a prefab is in no scene (no Awake, Start or Update; Find doesn't see it).</summary>
    public static GameObject Prefab(string name) {
      return new GameObject(name) { isPrefab = true };
    }

    internal bool inScene { get { return !transform.root.gameObject.isPrefab; } }

    public bool activeSelf { get { return active; } }

    public bool activeInHierarchy {
      get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
    }

    public void SetActive(bool value) {
      // Unity also sends OnEnable or OnDisable to the components at this point; this stub only
      // runs any Awake still pending.
      active = value;
      Awaken();
    }

    public T AddComponent<T>() where T : Component {
      T component = (T)AddComponent(typeof(T));
      Awaken();
      return component;
    }

    Component AddComponent(Type type) {
      Component component = Attach(type);
      foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true)) {
        if (GetComponent(require.type) == null) AddComponent(require.type);
      }
      return component;
    }

    Component Attach(Type type) {
      var component = (Component)Activator.CreateInstance(type);
      component.gameObject = this;
      components.Add(component);
      return component;
    }

    Component GetComponent(Type type) {
      return components.Find(type.IsInstanceOfType);
    }

    public T GetComponent<T>() where T : Component {
      return (T)GetComponent(typeof(T));
    }

    public T GetComponentInChildren<T>() where T : Component {
      T[] found = GetComponentsInChildren<T>();
      return found.Length > 0 ? found[0] : null;
    }

    public T[] GetComponentsInChildren<T>() where T : Component {
      var found = new List<T>();
      Collect(found);
      return found.ToArray();
    }

    void Collect<T>(List<T> found) where T : Component {
      if (!activeInHierarchy) return;
      foreach (Component c in components) {
        if (c is T t) found.Add(t);
      }
      foreach (Transform child in transform.children) child.gameObject.Collect(found);
    }

    public static GameObject Find(string name) {
      // Only an exact name matches in this stub, whereas Unity's GameObject.Find also accepts a
      // path made of a parent's name, a slash and a child's name.
      return all.Find(go => go.name == name && go.inScene && go.activeInHierarchy);
    }

    /// <summary>Runs Awake once on each component of this active scene object and its active children.</summary>
    internal void Awaken() {
      if (!inScene || !activeInHierarchy) return;
      foreach (Component c in components.ToArray()) {
        if (!c.awoken) {
          c.awoken = true;
          c.Invoke("Awake");
        }
      }
      foreach (Transform child in transform.children.ToArray()) child.gameObject.Awaken();
    }

    internal GameObject CopyTree(Dictionary<Object, Object> map) {
      // Each copy keeps the source's name in this stub, whereas Unity names the instantiated root
      // after the original followed by (Clone).
      var copy = new GameObject(name);
      copy.active = active;
      copy.transform.localPosition = transform.localPosition;
      copy.transform.localRotation = transform.localRotation;
      copy.transform.localScale = transform.localScale;
      map[this] = copy;
      map[transform] = copy.transform;
      foreach (Component c in components) {
        if (!(c is Transform)) map[c] = copy.Attach(c.GetType());
      }
      foreach (Transform child in transform.children) {
        GameObject childCopy = child.gameObject.CopyTree(map);
        childCopy.transform.SetParent(copy.transform);
      }
      return copy;
    }

    internal void Destroy() {
      all.Remove(this);
      foreach (Component c in components) c.destroyed = true;
    }
  }

  public class Component : Object {
    internal bool awoken;
    internal bool started;
    internal bool destroyed;

    public GameObject gameObject { get; internal set; }

    public Transform transform { get { return gameObject.transform; } }

    public AudioSource audio { get { return GetComponent<AudioSource>(); } }

    public T GetComponent<T>() where T : Component {
      return gameObject.GetComponent<T>();
    }

    public T GetComponentInChildren<T>() where T : Component {
      return gameObject.GetComponentInChildren<T>();
    }

    public T[] GetComponentsInChildren<T>() where T : Component {
      return gameObject.GetComponentsInChildren<T>();
    }

    static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

    /// <summary>Calls the Awake, Start or Update declared by the most derived class, whatever its visibility.</summary>
    internal void Invoke(string method) {
      Type type = GetType();
      if (!methods.TryGetValue((type, method), out MethodInfo info)) {
        for (Type t = type; info == null && t != typeof(Component); t = t.BaseType) {
          info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
        }
        methods[(type, method)] = info;
      }
      if (info == null) return;
      try {
        info.Invoke(this, null);
      } catch (TargetInvocationException e) {
        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
      }
    }

    /// <summary>A touch reaches an active object whose BoxCollider, if it has one, is enabled.</summary>
    internal bool Touchable() {
      BoxCollider box = GetComponent<BoxCollider>();
      return gameObject.activeInHierarchy && (box == null || box.enabled);
    }
  }

  public class Transform : Component {
    Transform _parent;
    internal readonly List<Transform> children = new List<Transform>();

    public Vector3 localPosition;
    public Vector3 localScale = new Vector3(1f, 1f, 1f);
    public Quaternion localRotation;

    public Vector3 position {
      // The world position here is the parents' local positions added up; Unity also applies each
      // parent's rotation and scale.
      get { return _parent == null ? localPosition : _parent.position + localPosition; }
      set { localPosition = _parent == null ? value : value - _parent.position; }
    }

    public Quaternion rotation {
      // In this stub the rotation is just the local rotation, whereas Unity combines it with the
      // rotations of the parents.
      get { return localRotation; }
      set { localRotation = value; }
    }

    /// <summary>Setting the parent keeps the world position.</summary>
    public Transform parent {
      get { return _parent; }
      set {
        Vector3 world = position;
        SetParent(value);
        position = world;
      }
    }

    internal void SetParent(Transform value) {
      if (_parent != null) _parent.children.Remove(this);
      _parent = value;
      if (value != null) value.children.Add(this);
    }

    public Transform root { get { return _parent == null ? this : _parent.root; } }
  }

  public class Behaviour : Component {
    public bool enabled = true;
  }

  public class MonoBehaviour : Behaviour {
  }

  public class MeshRenderer : Behaviour {
  }

  public class BoxCollider : Behaviour {
  }

  public class AudioListener : Behaviour {
  }

  public class HideInInspector : Attribute {
  }

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public class RequireComponent : Attribute {
    public readonly Type type;

    public RequireComponent(Type type) {
      this.type = type;
    }
  }
}
