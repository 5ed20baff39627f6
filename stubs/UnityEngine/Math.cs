// Stand-in for the Unity engine (UnityEngine): the vectors, rotations, colours and maths that the
// game's scripts use.
namespace UnityEngine {
  public struct Vector2 {
    public float x;
    public float y;

    public Vector2(float x, float y) {
      this.x = x;
      this.y = y;
    }
  }

  public struct Vector3 {
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z = 0f) {
      this.x = x;
      this.y = y;
      this.z = z;
    }

    public static Vector3 operator +(Vector3 a, Vector3 b) {
      return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public static Vector3 operator -(Vector3 a, Vector3 b) {
      return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public static float Distance(Vector3 a, Vector3 b) {
      Vector3 d = a - b;
      return (float)System.Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
    }
  }

  /// <summary>Kept as its Euler angles in degrees, each in 0..360.</summary>
  public struct Quaternion {
    /// <summary>
    /// This stub keeps the wrapped Euler angles and gives them back exactly, e.g. Euler(0, 0, -90)
    /// reads as z = 270, whereas Unity stores a four-component rotation and recomputes eulerAngles
    /// from it.
    /// </summary>
    public Vector3 eulerAngles { get; private set; }

    public static Quaternion Euler(float x, float y, float z) {
      return new Quaternion { eulerAngles = new Vector3(Wrap(x), Wrap(y), Wrap(z)) };
    }

    static float Wrap(float angle) {
      angle %= 360f;
      return angle < 0f ? angle + 360f : angle;
    }
  }

  public struct Color {
    public float r;
    public float g;
    public float b;
    public float a;

    public Color(float r, float g, float b, float a = 1f) {
      this.r = r;
      this.g = g;
      this.b = b;
      this.a = a;
    }
  }

  public struct Color32 {
    public byte r;
    public byte g;
    public byte b;
    public byte a;

    public Color32(byte r, byte g, byte b, byte a) {
      this.r = r;
      this.g = g;
      this.b = b;
      this.a = a;
    }

    public static implicit operator Color(Color32 c) {
      return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }
  }

  public static class Mathf {
    public static float Min(float a, float b) {
      return a < b ? a : b;
    }

    public static float Abs(float f) {
      return System.Math.Abs(f);
    }

    public static float Sin(float f) {
      return (float)System.Math.Sin(f);
    }

    public static int RoundToInt(float f) {
      return (int)System.Math.Round(f);
    }
  }

  public static class Random {
    static readonly System.Random random = new System.Random();

    /// <summary>An int from min up to max, max excluded.</summary>
    public static int Range(int min, int max) {
      return random.Next(min, max);
    }

    /// <summary>A float from min to max.</summary>
    public static float Range(float min, float max) {
      // Unity's float Range can return max itself; here NextDouble stays below 1, so max comes
      // only through float rounding.
      return min + (float)random.NextDouble() * (max - min);
    }
  }
}
