/*
 * Shows a magnifier view while the local controller spawns or while the mobile zoom button is
 * held. The view is a camera and a mesh, both created in Init. At spawn start, a coroutine waits
 * until the spawn handle is far enough from its origin, then claims it as the current handle and
 * activates both parts. Spawn end and zoom end deactivate them again. The static IsVisible flag
 * mirrors that state for other code, and CameraPosition and AnchorPosition give where to look and
 * which corner to use, taken from the current handle or the zoom button.
 */
using System.Collections;
using UnityEngine;

public partial class Magnifier : MonoBehaviour {

  FungiLocalInputController controller;
  MagnifierCam magCam;
  MagnifierMesh magMesh;

  public bool IsEnabledWithSpawn;

  public static bool IsVisible { get; private set; }

  public enum MagnifierAnchor {
    None,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight,
    Touch
  }

  /// <summary>
  /// Creates a new GameObject for the component and wires it through Init, which needs the
  /// controller before anything else can work.
  /// </summary>
  public static Magnifier Create(FungiLocalInputController controller) {
    GameObject go = new GameObject("Magnifier");
    Magnifier mag = go.AddComponent<Magnifier>();
    mag.Init(controller);
    return mag;
  }

  void Init(FungiLocalInputController controller) {
    this.controller = controller;
    controller.OnSpawnStart += OnSpawnStart;
    controller.OnSpawnEnd += OnSpawnEnd;

    // The mesh is created first because MagnifierCam.Create takes it as an argument.
    magMesh = MagnifierMesh.Create(this);
    magCam = MagnifierCam.Create(this, magMesh);

    if (Mobile.MobileZoomerButton.Instance != null) {
      // Plain assignment replaces whatever callbacks the zoom button held before.
      Mobile.MobileZoomerButton.Instance.OnStart = OnZoomStart;
      Mobile.MobileZoomerButton.Instance.OnEnd = OnZoomEnd;
    }

    // Spawn-driven magnification follows the game option as read at this moment; later option
    // changes only apply through IsEnabledWithSpawn.
    IsEnabledWithSpawn = GameOptions.Magnifier;
  }

  void OnControllerWillDestroy(FungiLocalInputController controller) {
    Destroy(gameObject);
  }

  bool isDestroyed = false;
  void OnDestroy() {
    // The guard makes the teardown below run only once, even if OnDestroy is reached again.
    if (isDestroyed) {
      return;
    }

    isDestroyed = true;

    if (controller != null) {
      controller.OnSpawnStart -= OnSpawnStart;
      controller.OnSpawnEnd -= OnSpawnEnd;
    }

    if (Mobile.MobileZoomerButton.Instance != null) {
      Mobile.MobileZoomerButton.Instance.OnStart -= OnZoomStart;
      Mobile.MobileZoomerButton.Instance.OnEnd -= OnZoomEnd;
    }

    // The camera and mesh live on their own GameObjects, so they have to be destroyed explicitly
    // along with this one.
    if (magCam != null) {
      Destroy(magCam.gameObject);
    }
    if (magMesh != null) {
      Destroy(magMesh.gameObject);
    }
  }

  public void Destroy() {
    // The static flag is cleared here because OnDestroy leaves IsVisible untouched.
    IsVisible = false;
    Destroy(this.gameObject);
  }

  void OnSpawnStart(InputSpawnHandle spawnHandle) {
    if (IsEnabledWithSpawn) {
      StartCoroutine(StartWhenFarEnough(spawnHandle));
    }
  }

  /// <summary>
  /// If a second spawn starts while one is magnified, this exits at once. Otherwise it polls each
  /// frame until the handle leaves the origin area or finishes, and it only magnifies a handle that
  /// is still running.
  /// </summary>
  IEnumerator StartWhenFarEnough(InputSpawnHandle handle) {
    // never interrupt other mag
    if (currentSpawnHandle != null) {
      yield break;
    }
    yield return new WaitUntil(() => !handle.TooCloseToOrigin || handle.HasFinishedOrAborted);
    if (!handle.HasFinishedOrAborted) {
      currentSpawnHandle = handle;
      magCam.Activate(); magMesh.Activate(); IsVisible = true;
    }
  }

  void OnSpawnEnd(InputSpawnHandle spawnHandle) {
    // Deactivates whichever handle ended and clears the current handle, so the next spawn can
    // claim the magnifier.
    magCam.Deactivate(); magMesh.Deactivate();
    currentSpawnHandle = null;
    IsVisible = false;
  }

  void OnZoomStart() {
    // Zooming takes over from any spawn magnification by dropping the current handle, so
    // AnchorPosition reports Touch instead.
    currentSpawnHandle = null;
    isZooming = true;
    magCam.Activate(); magMesh.Activate();
    IsVisible = true;
  }

  bool isZooming = false;

  void OnZoomEnd() {
    isZooming = false;
    magCam.Deactivate(); magMesh.Deactivate();
    IsVisible = false;
  }

  /// <summary>
  /// The zoom button wins while it is acting; otherwise the current spawn's target is used, and
  /// with neither the result is Vector3.zero. Both active cases keep the chosen x and y with a
  /// fixed z of -10.
  /// </summary>
  public Vector3 CameraPosition {
    get {
      if (Mobile.MobileZoomerButton.IsActing) {
        return new Vector3(Mobile.MobileZoomerButton.Instance.MagnifierWorldPosition.x,
            Mobile.MobileZoomerButton.Instance.MagnifierWorldPosition.y, -10);
      } else if (currentSpawnHandle == null) {
        return Vector3.zero;
      } else {
        return new Vector3(currentSpawnHandle.TargetPosition.x, currentSpawnHandle.TargetPosition.y, -10);
      }
    }
  }

  public MagnifierAnchor AnchorPosition {
    get {
      // Without a handle the anchor is Touch during zoom and None otherwise; any case not matched
      // below falls back to TopLeft.
      if (currentSpawnHandle == null) {
        if (isZooming) {
          return MagnifierAnchor.Touch;
        } else {
          return MagnifierAnchor.None;
        }
      }
      // Vertical
      if (ViewportController.Instance.Size.y > ViewportController.Instance.Size.x) {
        // In portrait, a target whose y is above the viewport's bottom y minus the mesh height
        // moves to TopRight when it lies left of the viewport position.
        if (currentSpawnHandle.TargetPosition.y > 
            ViewportController.Instance.BottomRight.y - magMesh.MeshScale.y) {
          if (currentSpawnHandle.TargetPosition.x < ViewportController.Instance.Position.x) {
            return MagnifierAnchor.TopRight;
          } else {
            return MagnifierAnchor.TopLeft;
          }
        } else {
          return MagnifierAnchor.TopLeft;
        }
      // Landscape
      } else {
        // In landscape, a target less than one mesh width to the right of UpperLeft.x gets
        // BottomLeft when above the viewport position. Example: UpperLeft.x -8, mesh width 2,
        // target x -7 falls inside that band.
        if (currentSpawnHandle.TargetPosition.x < ViewportController.Instance.UpperLeft.x + magMesh.MeshScale.x) {
          if (currentSpawnHandle.TargetPosition.y > ViewportController.Instance.Position.y) {
            return MagnifierAnchor.BottomLeft;
          } else {
            return MagnifierAnchor.TopLeft;
          }
        } else {
          return MagnifierAnchor.TopLeft;
        }
      }
    }
  }
}
