// Stand-in for Unity's Transform/RectTransform hierarchy, Screen and the orthographic Camera maths.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

public class Transform : Component {
	internal Transform _parent;
	internal List<Transform> children = new List<Transform>();
	internal Vector3 lp;
	internal Quaternion lr = Quaternion.identity;
	internal Vector3 ls = Vector3.one;

	internal virtual Vector3 LP { get => lp; set => lp = value; }
	internal virtual void CopyFrom(Transform t) { lp = t.lp; lr = t.lr; ls = t.ls; }
	public Vector3 localPosition { get => LP; set => LP = value; }
	public Vector3 localScale { get => ls; set => ls = value; }
	public Vector3 position {
		get => _parent is null ? LP : _parent.TransformPoint(LP);
		set => LP = _parent is null ? value : _parent.InverseTransformPoint(value);
	}
	public Quaternion rotation {
		get => _parent is null ? lr : _parent.rotation * lr;
		set => lr = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
	}
	public Vector3 lossyScale => _parent is null ? ls : Vector3.Scale(_parent.lossyScale, ls);
	public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
	public Vector3 TransformPoint(Vector3 p) {
		var q = LP + lr * Vector3.Scale(ls, p);
		return _parent is null ? q : _parent.TransformPoint(q);
	}
	public Vector3 InverseTransformPoint(Vector3 p) {
		var q = Quaternion.Inverse(lr) * ((_parent is null ? p : _parent.InverseTransformPoint(p)) - LP);
		return new Vector3(ls.x == 0 ? 0 : q.x / ls.x, ls.y == 0 ? 0 : q.y / ls.y, ls.z == 0 ? 0 : q.z / ls.z);
	}

	public Transform parent { get => _parent; set => SetParent(value); }
	public Transform root { get { var t = this; while (t._parent is not null) t = t._parent; return t; } }
	public int childCount => children.Count;
	public Transform GetChild(int index) => children[index];
	public void SetParent(Transform p) => SetParent(p, true);
	public void SetParent(Transform p, bool worldPositionStays) {
		bool was = go.activeInHierarchy;
		SetParentRaw(p, worldPositionStays);
		PlayerLoop.ApplyActivation(go, was);
	}
	internal void SetParentRaw(Transform p, bool stays) {
		if (ReferenceEquals(p, _parent)) return;
		Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
		_parent?.children.Remove(this);
		_parent = p;
		p?.children.Add(this);
		if (!stays) return;
		position = wp; rotation = wr;
		var s = p is null ? Vector3.one : p.lossyScale;
		ls = new Vector3(s.x == 0 ? 0 : ws.x / s.x, s.y == 0 ? 0 : ws.y / s.y, s.z == 0 ? 0 : ws.z / s.z);
	}
	public Transform Find(string n) {
		var t = this;
		foreach (var part in n.Split('/')) if ((t = t.children.FirstOrDefault(c => c.go._name == part)) is null) return null;
		return t;
	}
	public bool IsChildOf(Transform p) { for (var t = this; t is not null; t = t._parent) if (ReferenceEquals(t, p)) return true; return false; }

	internal void ReplaceWithRect() {
		var rt = new RectTransform { go = go, _parent = _parent, children = children };
		rt.CopyFrom(this);
		if (_parent is not null) _parent.children[_parent.children.IndexOf(this)] = rt;
		foreach (var c in children) c._parent = rt;
		go.components[0] = rt;
		destroyed = true;
	}
}

// A RectTransform keeps anchoredPosition and derives localPosition from it and its parent's rect.
public sealed class RectTransform : Transform {
	float z;
	public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
	public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
	public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
	public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
	public Vector2 anchoredPosition { get; set; }

	Rect ParentRect => _parent is RectTransform p ? p.rect : default;
	Vector2 AnchorRef {
		get {
			var r = ParentRect;
			return new Vector2(r.x + (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x) * r.width, r.y + (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y) * r.height);
		}
	}
	internal override Vector3 LP {
		get { var a = AnchorRef; return new Vector3(a.x + anchoredPosition.x, a.y + anchoredPosition.y, z); }
		set { var a = AnchorRef; anchoredPosition = new Vector2(value.x - a.x, value.y - a.y); z = value.z; }
	}
	internal override void CopyFrom(Transform t) {
		base.CopyFrom(t);
		if (t is RectTransform r) { z = r.z; anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot; sizeDelta = r.sizeDelta; anchoredPosition = r.anchoredPosition; }
		else LP = t.lp;
	}
	public Rect rect {
		get {
			var p = ParentRect;
			float w = sizeDelta.x + (anchorMax.x - anchorMin.x) * p.width, h = sizeDelta.y + (anchorMax.y - anchorMin.y) * p.height;
			return new Rect(-pivot.x * w, -pivot.y * h, w, h);
		}
	}
	public Vector2 offsetMin {
		get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
		set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
	}
	public Vector2 offsetMax {
		get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
		set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
	}
}

public enum ScreenOrientation { LandscapeLeft = 3 }
public static class Screen {
	/// <summary>
	/// In this stub width, height and orientation are settable and start at fixed defaults. In
	/// Unity, width and height are read-only and report the actual window or display size.
	/// </summary>
	public static int width { get; set; } = 1280;
	public static int height { get; set; } = 720;
	public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
	internal static void Reset() { width = 1280; height = 720; orientation = ScreenOrientation.LandscapeLeft; }
}

// Layers are not rendered: no layer has a name, so a mask of names is empty.
public struct LayerMask { public static int GetMask(params string[] layerNames) => 0; }

public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
// Screen/world mapping: orthographic, from the camera's position, orthographicSize and the Screen size (rotation ignored).
public class Camera : Behaviour {
	float? _aspect;
	// Every Camera made (AddComponent and Instantiate construct them), so main need not scan all objects; destroyed ones are dropped here.
	static readonly List<Camera> cameras = new List<Camera>();
	public Camera() { cameras.Add(this); }
	public static Camera main {
		get {
			cameras.RemoveAll(c => c.destroyed);
			foreach (var c in cameras)
				if (c.go is not null && c.enabled && c.go.tag == "MainCamera" && c.go.activeInHierarchy) return c;
			return null;
		}
	}
	/// <summary>
	/// Stored only: the mapping below is orthographic whatever this flag holds, whereas Unity uses
	/// a perspective projection when it is false.
	/// </summary>
	public bool orthographic { get; set; }
	public float orthographicSize { get; set; } = 5f;
	public float aspect { get => _aspect ?? pixelWidth / (float)pixelHeight; set => _aspect = value; }
	public void ResetAspect() => _aspect = null;
	/// <summary>
	/// Always the Screen size in this stub, even when targetTexture is set; Unity uses the render
	/// texture's size in that case.
	/// </summary>
	public int pixelWidth => Screen.width;
	public int pixelHeight => Screen.height;
	public Color backgroundColor { get; set; }
	public int cullingMask { get; set; } = -1;
	public RenderTexture targetTexture { get; set; }
	public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
	public bool allowHDR { get; set; }
	public bool allowMSAA { get; set; }
	public Vector3 ScreenToWorldPoint(Vector3 p) {
		var c = transform.position;
		return new Vector3(c.x + (p.x / pixelWidth * 2f - 1f) * orthographicSize * aspect, c.y + (p.y / pixelHeight * 2f - 1f) * orthographicSize, c.z + p.z);
	}
	public Vector3 WorldToScreenPoint(Vector3 w) {
		var c = transform.position;
		return new Vector3(((w.x - c.x) / (orthographicSize * aspect) + 1f) / 2f * pixelWidth, ((w.y - c.y) / orthographicSize + 1f) / 2f * pixelHeight, w.z - c.z);
	}
}
}
