// Stand-in for Unity's Mathf and Random (real maths; Random over System.Random.Shared).
using System;
namespace UnityEngine {
public static class Mathf {
	public const float PI = (float)Math.PI;
	public const float Infinity = float.PositiveInfinity;
	public const float Deg2Rad = 0.0174532924f;
	public const float Rad2Deg = 57.29578f;
	public static float Sin(float f) => (float)Math.Sin(f);
	public static float Cos(float f) => (float)Math.Cos(f);
	public static float Atan(float f) => (float)Math.Atan(f);
	public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
	public static float Sqrt(float f) => (float)Math.Sqrt(f);
	public static float Pow(float f, float p) => (float)Math.Pow(f, p);
	public static float Abs(float f) => Math.Abs(f);
	public static int Abs(int v) => Math.Abs(v);
	public static float Min(float a, float b) => a < b ? a : b;
	public static int Min(int a, int b) => a < b ? a : b;
	public static float Max(float a, float b) => a > b ? a : b;
	public static int Max(int a, int b) => a > b ? a : b;
	public static float Sign(float f) => f >= 0f ? 1f : -1f;
	public static float Floor(float f) => (float)Math.Floor(f);
	public static float Round(float f) => (float)Math.Round(f);
	public static int FloorToInt(float f) => (int)Math.Floor(f);
	public static int CeilToInt(float f) => (int)Math.Ceiling(f);
	public static int RoundToInt(float f) => (int)Math.Round(f);
	public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
	public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
	public static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;
	public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
	public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0f, length);
	public static float DeltaAngle(float current, float target) { float d = Repeat(target - current, 360f); return d > 180f ? d - 360f : d; }
	public static float LerpAngle(float a, float b, float t) => a + DeltaAngle(a, b) * Clamp01(t);
	public static float SmoothStep(float from, float to, float t) { t = Clamp01(t); t = t * t * (3f - 2f * t); return from + (to - from) * t; }
	public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime)
		=> SmoothDamp(current, target, ref currentVelocity, smoothTime, Infinity, Time.deltaTime);
	// Critically damped spring towards target; velocity is carried between calls.
	public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime) {
		if (deltaTime <= 0f) return current;
		smoothTime = Max(0.0001f, smoothTime);
		float omega = 2f / smoothTime, k = omega * deltaTime;
		float decay = 1f / (1f + k + 0.48f * k * k + 0.235f * k * k * k);
		float offset = Clamp(current - target, -maxSpeed * smoothTime, maxSpeed * smoothTime);
		float step = (currentVelocity + omega * offset) * deltaTime;
		currentVelocity = (currentVelocity - omega * step) * decay;
		float result = current - offset + (offset + step) * decay;
		// Unity's test, (target - current > 0) == (result > target), also snaps when current
		// already equals target and result is not above it, but this product is 0 then, so a
		// leftover velocity moves the value away from target.
		if ((target - current) * (result - target) > 0f) { result = target; currentVelocity = 0f; }
		return result;
	}
}

public static class Random {
	/// <summary>
	/// Values come from System.Random.Shared, which takes no seed, so a sequence cannot be replayed
	/// here, unlike Unity's Random, which InitState can reseed.
	/// </summary>
	static readonly System.Random rng = System.Random.Shared;
	// In [0, 1], both ends included.
	public static float value => rng.Next(0x1000001) / (float)0x1000000;
	public static float Range(float min, float max) => min + (max - min) * value;
	// max is exclusive; if max < min the result lies in (max, min].
	public static int Range(int min, int max) => max == min ? min : max > min ? (int)(min + rng.NextInt64((long)max - min)) : (int)(min - rng.NextInt64((long)min - max));
	public static Vector2 insideUnitCircle { get { float a = value * 2f * Mathf.PI, r = Mathf.Sqrt(value); return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a)); } }
}
}
