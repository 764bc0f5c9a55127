// Stand-in for Unity's rendering assets (Material, Shader, textures, Sprite, Mesh, Graphics): inert holders of the values set on them.
using System.Collections.Concurrent;
using System.Collections.Generic;
namespace UnityEngine {
public enum TextureFormat { Alpha8 = 1, RGBA32 = 4 }
public enum RenderTextureFormat { ARGBHalf = 2, Default = 7 }
public enum FilterMode { Point, Bilinear }
public enum TextureWrapMode { Repeat, Clamp }
public enum SpriteMeshType { FullRect, Tight }

public class Shader : Object {
	static readonly ConcurrentDictionary<string, Shader> shaders = new ConcurrentDictionary<string, Shader>();
	static readonly ConcurrentDictionary<string, int> ids = new ConcurrentDictionary<string, int>();
	static int lastId;
	/// <summary>
	/// Any name gives a shader here, made on first use and reused after; Unity returns null for a
	/// shader it cannot find.
	/// </summary>
	public static Shader Find(string name) => shaders.GetOrAdd(name, n => new Shader { name = n });
	public static int PropertyToID(string name) => ids.GetOrAdd(name, _ => System.Threading.Interlocked.Increment(ref lastId));
}

public class Material : Object {
	readonly Dictionary<int, object> props = new Dictionary<int, object>();
	internal Renderer owner;
	public Material(Shader shader) { this.shader = shader; name = shader?.name; }
	public Material(Material source) {
		shader = source.shader; name = source.name; enableInstancing = source.enableInstancing;
		props = new Dictionary<int, object>(source.props);
	}
	public Shader shader { get; set; }
	public bool enableInstancing { get; set; }
	public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
	public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
	T Get<T>(string name) => props.TryGetValue(Shader.PropertyToID(name), out var v) && v is T t ? t : default;
	void Set(string name, object v) => props[Shader.PropertyToID(name)] = v;
	public void SetFloat(string name, float v) => Set(name, v);
	public float GetFloat(string name) => Get<float>(name);
	public void SetInt(string name, int v) => Set(name, (float)v);
	public void SetColor(string name, Color v) => Set(name, v);
	public Color GetColor(string name) => Get<Color>(name);
	public void SetVector(string name, Vector4 v) => Set(name, v);
	public void SetVectorArray(string name, Vector4[] v) => Set(name, v.Clone());
	public void SetTexture(string name, Texture v) => Set(name, v);
	public void SetTexture(int id, Texture v) => props[id] = v;
	public Texture GetTexture(string name) => Get<Texture>(name);
}

public class Texture : Object {
	public virtual int width { get; set; }
	public virtual int height { get; set; }
	public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	public TextureWrapMode wrapMode { get; set; }
}

// Pixels are not kept: nothing reads them back.
public class Texture2D : Texture {
	public TextureFormat format { get; }
	public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
	public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear = false) {
		this.width = width; this.height = height; format = textureFormat;
	}
	byte[] raw = new byte[0];
	public void LoadRawTextureData(byte[] data) { raw = (byte[])data.Clone(); }
	public byte[] GetRawTextureData() => (byte[])raw.Clone();
	public void SetPixels(Color[] colors) { }
	public void Apply() { }
}

public class RenderTexture : Texture {
	public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
	public RenderTexture(int width, int height, int depth, RenderTextureFormat format) {
		this.width = width; this.height = height; this.depth = depth; this.format = format;
	}
	public int depth { get; }
	public RenderTextureFormat format { get; }
	public void Release() { }
	/// <summary>
	/// Always a new texture here; Unity hands back a pooled one when a matching one is free.
	/// </summary>
	public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
		=> new RenderTexture(width, height, depthBuffer, format);
	public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();
}

public class Sprite : Object {
	public Texture2D texture { get; private set; }
	public Rect rect { get; private set; }
	public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
		=> new Sprite { texture = texture, rect = rect };
}

public class Mesh : Object {
	Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
	Vector2[] _uv = new Vector2[0];
	int[] _triangles = new int[0];
	static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
	public Vector3[] vertices { get => Copy(_vertices); set => _vertices = Copy(value); }
	public Vector3[] normals { get => Copy(_normals); set => _normals = Copy(value); }
	public Vector2[] uv { get => Copy(_uv); set => _uv = Copy(value); }
	public int[] triangles { get => Copy(_triangles); set => _triangles = Copy(value); }
}

public static class Graphics {
	/// <summary>
	/// Draws nothing, so dest keeps its contents; Unity copies source into dest through the
	/// material.
	/// </summary>
	public static void Blit(Texture source, RenderTexture dest, Material mat = null, int pass = -1) { }
}

public static class SystemInfo {
	/// <summary>
	/// Fixed values here; Unity reports the running device's limit and format support.
	/// </summary>
	public static int maxTextureSize => 8192;
	public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
}

public static class QualitySettings {
	public static int vSyncCount { get; set; } = 1;
}
}
namespace UnityEngine.Rendering { internal static class NamespaceAnchor { } }
namespace UnityEngine.Experimental.Rendering { internal static class NamespaceAnchor { } }
