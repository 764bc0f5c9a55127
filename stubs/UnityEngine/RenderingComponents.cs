// Stand-in for Unity's renderer and canvas components (Renderer, MeshRenderer, SpriteRenderer, MeshFilter, Canvas*): inert holders.
namespace UnityEngine {
public class Renderer : Component {
	Material _material;
	public bool enabled { get; set; } = true;
	// As in Unity, reading material gives this renderer its own copy the first time.
	public Material material {
		get {
			if (_material != null && _material.owner != this) { _material = new Material(_material); _material.owner = this; }
			return _material;
		}
		set => _material = value;
	}
}
public class MeshRenderer : Renderer { }
public class SpriteRenderer : Renderer {
	public Sprite sprite { get; set; }
}
public class MeshFilter : Component {
	public Mesh sharedMesh { get; set; }
	public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
}
public class Canvas : Behaviour { }
public class CanvasGroup : Behaviour {
	public float alpha { get; set; } = 1f;
}
public class CanvasRenderer : Component {
	Material[] materials = new Material[0];
	Mesh mesh;
	public int materialCount { get => materials.Length; set => System.Array.Resize(ref materials, value); }
	public void SetMaterial(Material material, int index) => materials[index] = material;
	public Material GetMaterial(int index) => materials[index];
	public void SetMesh(Mesh mesh) => this.mesh = mesh;
	public void Clear() => mesh = null;
}
}
