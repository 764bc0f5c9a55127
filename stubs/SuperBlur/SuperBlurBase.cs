// Stand-in for the Super Blur package's base class (third-party); drawing is inert here.
using System;
using UnityEngine;
namespace SuperBlur {
public class SuperBlurBase : MonoBehaviour {
	// The package's RenderMode enum lives in the game's assembly, so the mode is held by value here and compares with it.
	public struct Mode {
		readonly int value;
		Mode(int v) { value = v; }
		public static implicit operator Mode(Enum mode) => new Mode(Convert.ToInt32(mode));
		public static bool operator ==(Mode a, Enum b) => a.value == Convert.ToInt32(b);
		public static bool operator !=(Mode a, Enum b) => !(a == b);
		public override bool Equals(object o) => o is Mode m && m.value == value;
		public override int GetHashCode() => value;
	}
	protected static class Uniforms {
		public static readonly int _BackgroundTexture = Shader.PropertyToID("_BackgroundTexture");
	}
	public Mode renderMode;
	public int downsample = 1;
	public int iterations = 2;
	public Material blurMaterial;
	public Material UIMaterial;
	protected void Blur(RenderTexture source, RenderTexture destination) {
		for (int i = 0; i < iterations; i++) Graphics.Blit(source, destination, blurMaterial);
	}
}
}
