// Stand-in for Unity's Quaternion, Color, Color32 and Rect value types with real maths.
using System;
using System.Globalization;
namespace UnityEngine {
public struct Quaternion : IEquatable<Quaternion> {
	public float x, y, z, w;
	public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
	public static Quaternion identity => new Quaternion(0, 0, 0, 1);
	public static Quaternion AngleAxis(float angle, Vector3 axis) {
		Vector3 n = axis.normalized; float h = angle * Mathf.Deg2Rad * 0.5f, s = (float)Math.Sin(h);
		return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(h));
	}
	// Rotation about z, then x, then y (degrees).
	public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
	public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
	public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
		a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
		a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
		a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
		a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
	public static Vector3 operator *(Quaternion q, Vector3 v) {
		Vector3 u = new Vector3(q.x, q.y, q.z);
		Vector3 t = 2f * Vector3.Cross(u, v);
		return v + q.w * t + Vector3.Cross(u, t);
	}
	public bool Equals(Quaternion o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
	public override bool Equals(object o) => o is Quaternion q && Equals(q);
	public override int GetHashCode() => HashCode.Combine(x, y, z, w);
	public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
}

public struct Color : IEquatable<Color> {
	public float r, g, b, a;
	public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	public Color(float r, float g, float b) : this(r, g, b, 1f) { }
	public static Color white => new Color(1, 1, 1, 1);
	public static Color black => new Color(0, 0, 0, 1);
	public static Color clear => new Color(0, 0, 0, 0);
	public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1);
	public static Color red => new Color(1, 0, 0, 1);
	public static Color green => new Color(0, 1, 0, 1);
	public static Color blue => new Color(0, 0, 1, 1);
	public static Color yellow => new Color(1, 0.92156863f, 0.015686275f, 1);
	public static Color Lerp(Color a, Color b, float t) { t = Mathf.Clamp01(t); return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t); }
	public bool Equals(Color o) => r.Equals(o.r) && g.Equals(o.g) && b.Equals(o.b) && a.Equals(o.a);
	public override bool Equals(object o) => o is Color c && Equals(c);
	public override int GetHashCode() => HashCode.Combine(r, g, b, a);
	public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
}

public struct Color32 : IEquatable<Color32> {
	public byte r, g, b, a;
	public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
	public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
	public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
	public bool Equals(Color32 o) => r == o.r && g == o.g && b == o.b && a == o.a;
	public override bool Equals(object o) => o is Color32 c && Equals(c);
	public override int GetHashCode() => HashCode.Combine(r, g, b, a);
	public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
}

public struct Rect : IEquatable<Rect> {
	public float x, y, width, height;
	public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
	public Vector2 size => new Vector2(width, height);
	public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
	/// <summary>
	/// Here a negative width or height still gives the smaller and larger edge, so Contains covers
	/// a flipped rect (x 10, width -4 takes x in [6, 10)); in Unity xMin returns x and xMax returns
	/// x + width, so there xMax lies below xMin and Contains(Vector2) finds no point.
	/// </summary>
	public float xMin => Math.Min(x, x + width);
	public float yMin => Math.Min(y, y + height);
	public float xMax => Math.Max(x, x + width);
	public float yMax => Math.Max(y, y + height);
	public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
	public bool Equals(Rect o) => x.Equals(o.x) && y.Equals(o.y) && width.Equals(o.width) && height.Equals(o.height);
	public override bool Equals(object o) => o is Rect r && Equals(r);
	public override int GetHashCode() => HashCode.Combine(x, y, width, height);
	public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
}
}
