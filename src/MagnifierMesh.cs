using UnityEngine;

/// <summary>
/// The lens of the Magnifier: a quad in a corner of the view (or at the touch) that shows what the
/// MagnifierCam sees. MeshScale is its size in world units.
/// </summary>
public class MagnifierMesh : MonoBehaviour {
    /// <summary>
    /// The lens side as a share of the shorter side of the view.
    /// </summary>
    public const float ScreenShare = 0.35f;

    private Magnifier magnifier;

    public MeshRenderer MeshRenderer { get; private set; }

    public Vector2 MeshScale { get; private set; }

    public static MagnifierMesh Create(Magnifier magnifier) {
        var mesh = new GameObject("MagnifierMesh").AddComponent<MagnifierMesh>();
        mesh.magnifier = magnifier;
        Util.MeshCreator.QuadScaled(mesh.gameObject, 1, 1, 0);
        mesh.MeshRenderer = mesh.gameObject.AddComponent<MeshRenderer>();
        mesh.MeshRenderer.material = Materials.MagnifierMaterial;
        mesh.Deactivate();
        return mesh;
    }

    public void Activate() {
        gameObject.SetActive(true);
    }

    public void Deactivate() {
        gameObject.SetActive(false);
    }

    private void LateUpdate() {
        var view = ViewportController.Instance;
        float s = ScreenShare * Mathf.Min(view.Size.x, view.Size.y);
        MeshScale = new Vector2(s, s);
        // UpperLeft holds the smallest x and y of the view, BottomRight the largest; top is large y.
        float left = view.UpperLeft.x + 0.5f * s, right = view.BottomRight.x - 0.5f * s;
        float bottom = view.UpperLeft.y + 0.5f * s, top = view.BottomRight.y - 0.5f * s;
        Vector2 pos;
        switch (magnifier.AnchorPosition) {
            case Magnifier.MagnifierAnchor.TopRight: pos = new Vector2(right, top); break;
            case Magnifier.MagnifierAnchor.BottomLeft: pos = new Vector2(left, bottom); break;
            case Magnifier.MagnifierAnchor.BottomRight: pos = new Vector2(right, bottom); break;
            case Magnifier.MagnifierAnchor.Touch: pos = (Vector2)magnifier.CameraPosition + new Vector2(0, s); break;
            default: pos = new Vector2(left, top); break;
        }
        transform.position = new Vector3(pos.x, pos.y, -6f);
        transform.localScale = new Vector3(s, s, 1);
    }
}

/// <summary>
/// The camera of the Magnifier: follows the magnifier's CameraPosition and renders a closer view
/// into the texture the lens shows.
/// </summary>
public class MagnifierCam : MonoBehaviour {
    /// <summary>
    /// How much closer than the main view the lens shows.
    /// </summary>
    public const float Magnification = 2.5f;

    private Magnifier magnifier;
    private MagnifierMesh mesh;
    private Camera cam;

    public static MagnifierCam Create(Magnifier magnifier, MagnifierMesh mesh) {
        var magCam = new GameObject("MagnifierCam").AddComponent<MagnifierCam>();
        magCam.magnifier = magnifier;
        magCam.mesh = mesh;
        magCam.cam = magCam.gameObject.AddComponent<Camera>();
        magCam.cam.targetTexture = new RenderTexture(256, 256, 0);
        mesh.MeshRenderer.material.mainTexture = magCam.cam.targetTexture;
        magCam.Deactivate();
        return magCam;
    }

    public void Activate() {
        gameObject.SetActive(true);
    }

    public void Deactivate() {
        gameObject.SetActive(false);
    }

    private void LateUpdate() {
        transform.position = magnifier.CameraPosition;
        cam.orthographicSize = Mathf.Max(0.5f, 0.5f * mesh.MeshScale.y / Magnification);
    }
}

public partial class Magnifier {
  /// <summary>
  /// The drag the lens follows; null while no spawn is magnified.
  /// </summary>
  InputSpawnHandle currentSpawnHandle;
}
