// Stand-in for Unity's vector value types (Vector2, Vector3, Vector4, Vector2Int) with real maths.
using System;
using System.Globalization;
namespace UnityEngine {
public struct Vector2 : IEquatable<Vector2> {
	public const float kEpsilon = 1e-5f;
	public float x, y;
	public Vector2(float x, float y) { this.x = x; this.y = y; }
	public float sqrMagnitude => x * x + y * y;
	public float SqrMagnitude() => x * x + y * y;
	public float magnitude => (float)Math.Sqrt(x * x + y * y);
	public Vector2 normalized { get { var v = this; v.Normalize(); return v; } }
	public void Normalize() { float m = magnitude; this = m > kEpsilon ? this / m : zero; }
	public static Vector2 zero => new Vector2(0, 0);
	public static Vector2 one => new Vector2(1, 1);
	public static Vector2 up => new Vector2(0, 1);
	public static Vector2 down => new Vector2(0, -1);
	public static Vector2 left => new Vector2(-1, 0);
	public static Vector2 right => new Vector2(1, 0);
	public static Vector2 positiveInfinity => new Vector2(float.PositiveInfinity, float.PositiveInfinity);
	public static Vector2 negativeInfinity => new Vector2(float.NegativeInfinity, float.NegativeInfinity);
	public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
	public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
	public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
	public static Vector2 LerpUnclamped(Vector2 a, Vector2 b, float t) => new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
	public static Vector2 Min(Vector2 a, Vector2 b) => new Vector2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
	public static Vector2 Max(Vector2 a, Vector2 b) => new Vector2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
	public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
	public static Vector2 ClampMagnitude(Vector2 v, float max) => v.sqrMagnitude > max * max ? v.normalized * max : v;
	public static Vector2 SmoothDamp(Vector2 current, Vector2 target, ref Vector2 currentVelocity, float smoothTime)
		=> SmoothDamp(current, target, ref currentVelocity, smoothTime, float.PositiveInfinity, Time.deltaTime);
	// Critically damped spring towards target; velocity is carried between calls.
	public static Vector2 SmoothDamp(Vector2 current, Vector2 target, ref Vector2 currentVelocity, float smoothTime, float maxSpeed, float deltaTime) {
		if (deltaTime <= 0f) return current;
		smoothTime = Math.Max(0.0001f, smoothTime);
		float omega = 2f / smoothTime, k = omega * deltaTime;
		float decay = 1f / (1f + k + 0.48f * k * k + 0.235f * k * k * k);
		Vector2 offset = ClampMagnitude(current - target, maxSpeed * smoothTime);
		Vector2 goal = current - offset;
		Vector2 step = (currentVelocity + omega * offset) * deltaTime;
		currentVelocity = (currentVelocity - omega * step) * decay;
		Vector2 result = goal + (offset + step) * decay;
		if (Dot(target - current, result - target) > 0f) { result = target; currentVelocity = zero; }
		return result;
	}
	public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
	public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
	public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
	public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.x / b.x, a.y / b.y);
	public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
	public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
	public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
	public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
	public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < kEpsilon * kEpsilon;
	public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
	public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
	public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
	public bool Equals(Vector2 o) => x.Equals(o.x) && y.Equals(o.y);
	public override bool Equals(object o) => o is Vector2 v && Equals(v);
	public override int GetHashCode() => HashCode.Combine(x, y);
	public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
}

public struct Vector3 : IEquatable<Vector3> {
	public const float kEpsilon = 1e-5f;
	public float x, y, z;
	public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
	public float sqrMagnitude => x * x + y * y + z * z;
	public float magnitude => (float)Math.Sqrt(sqrMagnitude);
	public Vector3 normalized { get { var v = this; v.Normalize(); return v; } }
	public void Normalize() { float m = magnitude; this = m > kEpsilon ? this / m : zero; }
	public static Vector3 zero => new Vector3(0, 0, 0);
	public static Vector3 one => new Vector3(1, 1, 1);
	public static Vector3 up => new Vector3(0, 1, 0);
	public static Vector3 right => new Vector3(1, 0, 0);
	public static Vector3 forward => new Vector3(0, 0, 1);
	public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
	public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
	public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
	public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
	public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
	public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
	public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
	public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
	public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
	/// <summary>
	/// Vector3 offers only exact Equals here; Unity also defines == and != on Vector3 that treat a
	/// difference below kEpsilon as equal, as Vector2's == does in this stub, so Vector3 values
	/// cannot be compared with == here.
	/// </summary>
	public bool Equals(Vector3 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z);
	public override bool Equals(object o) => o is Vector3 v && Equals(v);
	public override int GetHashCode() => HashCode.Combine(x, y, z);
	public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
}

public struct Vector4 : IEquatable<Vector4> {
	public float x, y, z, w;
	public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
	public Vector4(float x, float y, float z) : this(x, y, z, 0f) { }
	public static implicit operator Vector4(Vector3 v) => new Vector4(v.x, v.y, v.z, 0f);
	public static implicit operator Vector4(Vector2 v) => new Vector4(v.x, v.y, 0f, 0f);
	public bool Equals(Vector4 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
	public override bool Equals(object o) => o is Vector4 v && Equals(v);
	public override int GetHashCode() => HashCode.Combine(x, y, z, w);
	public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2}, {3:F2})", x, y, z, w);
}

public struct Vector2Int : IEquatable<Vector2Int> {
	public int x, y;
	public Vector2Int(int x, int y) { this.x = x; this.y = y; }
	public bool Equals(Vector2Int o) => x == o.x && y == o.y;
	public override bool Equals(object o) => o is Vector2Int v && Equals(v);
	public override int GetHashCode() => HashCode.Combine(x, y);
	public override string ToString() => "(" + x + ", " + y + ")";
}
}
