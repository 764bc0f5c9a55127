/*
 * Per-frame keyboard handler attached under the viewport. Pressing digits 0–9 (top row or keypad)
 * saves the current view into that slot, Shift plus a digit jumps to the saved view, and C centres
 * on the player's largest node. Pressing Shift zooms out to frame every saved view and all of the
 * player's nodes; releasing it returns to the earlier view only if the camera is still where the
 * zoom left it. Create must be used so that Init hooks the controller events: the controller's
 * destruction destroys this object, and each new spawn clears all slots. The Action fields let
 * other code react to saves, jumps, empty slots and zooms.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ViewportHotkeys : MonoBehaviour
{
  private FungiLocalInputController controller;
  /// <summary>
  /// Indexed by digit; a null entry means that slot has no saved view.
  /// </summary>
  public ViewportLock[] locks = new ViewportLock[10];
  /// <summary>
  /// Rebuilt from locks by sortLocks on every save or removal, so editing this list directly is
  /// lost at the next rebuild.
  /// </summary>
  public List<ViewportLock> SortedLocks = new List<ViewportLock>(10);
  public ViewportController view;
  public Action<int> OnSaveLock;
  public Action<int> OnMoveToLock;
  public Action<int> OnInvalidLockCall;
  public Action OnOverviewStart;
  public Action OnOverviewEnd;
  private bool isDestroyed;
  private float beforeOverviewOrthoSize;
  private float overviewOrthoSize;

  public static ViewportHotkeys Create(
    FungiLocalInputController controller,
    ViewportController viewport)
  {
    GameObject gameObject = new GameObject("ViewportHotkeys");
    gameObject.transform.SetParent(viewport.transform);
    ViewportHotkeys viewportHotkeys = gameObject.AddComponent<ViewportHotkeys>();
    viewportHotkeys.Init(controller, viewport);
    return viewportHotkeys;
  }

  protected void Init(FungiLocalInputController controller, ViewportController viewport)
  {
    this.controller = controller;
    this.view = viewport;
    controller.WillDestroy += this.OnControllerWillDestroy;
    controller.DidSpawnFungi += this.OnFungiSpawn;
  }

  private void OnControllerWillDestroy(FungiController controller) => Destroy(this.gameObject);

  /// <summary>
  /// The flag ensures the controller handlers are removed only once.
  /// </summary>
  private void OnDestroy()
  {
    if (this.isDestroyed)
      return;
    this.controller.WillDestroy -= this.OnControllerWillDestroy;
    this.controller.DidSpawnFungi -= this.OnFungiSpawn;
    this.isDestroyed = true;
  }

  /// <summary>
  /// A new spawn clears all saved views. The destroy subscription below only removes itself.
  /// </summary>
  private void OnFungiSpawn(FungiController controller, Fungi fungi)
  {
    fungi.WillDestroy += this.OnFungiWillDestroy;
    this.ResetHotkeys();
  }

  private void OnFungiWillDestroy(Fungi fungi) => fungi.WillDestroy -= this.OnFungiWillDestroy;

  /// <summary>
  /// Replacing the array drops every saved view without firing any callback.
  /// </summary>
  private void ResetHotkeys()
  {
    this.locks = new ViewportLock[10];
    this.SortedLocks.Clear();
  }

  /// <summary>
  /// number must be 0–9. Saving overwrites whatever the slot held; asking for an empty slot fires
  /// only OnInvalidLockCall.
  /// </summary>
  private void DoKey(int number, bool assign)
  {
    if (assign)
    {
      this.locks[number] = new ViewportLock(this.view, number);
      this.sortLocks();
      this.OnSaveLock?.Invoke(number);
    }
    else if (this.locks[number] != null)
    {
      this.locks[number].Apply(this.view);
      this.OnMoveToLock?.Invoke(number);
    }
    else
    {
      this.OnInvalidLockCall?.Invoke(number);
    }
  }

  /// <summary>
  /// Builds a largest-first list by ortho size. Each lock goes just after the last entry larger
  /// than it. For example, inserting 7 into [10, 5] gives [10, 7, 5], and inserting 12 gives [12,
  /// 10, 5]. An equal size goes before its equal: inserting 5 into [10, 5] puts the new 5 at index
  /// 1.
  /// </summary>
  private void sortLocks()
  {
    this.SortedLocks.Clear();
    for (int slot = 0; slot < this.locks.Length; ++slot)
    {
      if (this.locks[slot] != null)
      {
        int insertAt = 0;
        for (int sorted = 0; sorted < this.SortedLocks.Count; ++sorted)
        {
          if (this.locks[slot].OrthoSize < this.SortedLocks[sorted].OrthoSize)
            insertAt = sorted + 1;
        }
        this.SortedLocks.Insert(insertAt, this.locks[slot]);
      }
    }
  }

  private void Update()
  {
    // Checked before the anyKeyDown exit, because a frame where Shift is only released may have no
    // key pressed.
    if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift))
    {
      this.PossiblyRestoreView();
      this.OnOverviewEnd?.Invoke();
    }
    if (!Input.anyKeyDown)
      return;
    if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift))
    {
      this.Overview();
      this.OnOverviewStart?.Invoke();
    }
    // Shift held means jump rather than save. In the same frame Shift is first pressed, assign is
    // already false.
    bool assign = !Input.GetKey(KeyCode.RightShift) && !Input.GetKey(KeyCode.LeftShift);
    // The else-if chain handles one key per frame, and C wins over digits.
    if (Input.GetKeyDown(KeyCode.C))
    {
      if (this.controller == null || this.controller.Fungi == null)
        return;
      // Uses the ViewportController singleton rather than the view field.
      ViewportController.Instance.FocusOn(this.controller.Fungi.GetLargestNode());
    }
    else if (Input.GetKeyDown(KeyCode.Alpha0) || Input.GetKeyDown(KeyCode.Keypad0))
      this.DoKey(0, assign);
    else if (Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1))
      this.DoKey(1, assign);
    else if (Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2))
      this.DoKey(2, assign);
    else if (Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Keypad3))
      this.DoKey(3, assign);
    else if (Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Keypad4))
      this.DoKey(4, assign);
    else if (Input.GetKeyDown(KeyCode.Alpha5) || Input.GetKeyDown(KeyCode.Keypad5))
      this.DoKey(5, assign);
    else if (Input.GetKeyDown(KeyCode.Alpha6) || Input.GetKeyDown(KeyCode.Keypad6))
      this.DoKey(6, assign);
    else if (Input.GetKeyDown(KeyCode.Alpha7) || Input.GetKeyDown(KeyCode.Keypad7))
      this.DoKey(7, assign);
    else if (Input.GetKeyDown(KeyCode.Alpha8) || Input.GetKeyDown(KeyCode.Keypad8))
      this.DoKey(8, assign);
    else if (Input.GetKeyDown(KeyCode.Alpha9) || Input.GetKeyDown(KeyCode.Keypad9))
      this.DoKey(9, assign);
  }

  /// <summary>
  /// number must be 0–9.
  /// </summary>
  public void GotoLock(int number) => this.DoKey(number, false);

  /// <summary>
  /// Starts from infinite bounds and grows them to cover each saved view's rectangle and each
  /// node's position, plus or minus its capped range. The ortho size is half of the larger of
  /// height and width divided by aspect. For example, bounds from (0,0) to (40,10) at aspect 2 give
  /// vert 10 and horz 20, so size 10, centred at (20,5).
  /// </summary>
  private void Overview()
  {
    this.beforeOverviewPos = this.view.Position;
    this.beforeOverviewOrthoSize = this.view.OrthoSize;
    Vector2[] overviewUlBr = new Vector2[2]
    {
      Vector2.positiveInfinity,
      Vector2.negativeInfinity
    };
    bool anythingToFrame = false;
    for (int slot = 0; slot < this.locks.Length; ++slot)
    {
      if (this.locks[slot] != null)
      {
        Vector2[] ulBr = this.locks[slot].GetUlBr(this.view);
        overviewUlBr[0] = Vector2.Min(overviewUlBr[0], ulBr[0]);
        overviewUlBr[1] = Vector2.Max(overviewUlBr[1], ulBr[1]);
        anythingToFrame = true;
      }
    }
    if (this.controller.Fungi != null)
    {
      foreach (Node node in this.controller.Fungi.Nodes)
      {
        Vector2 range = new Vector2(node.CappedRange, node.CappedRange);
        overviewUlBr[0] = Vector2.Min(overviewUlBr[0], node.Position - range);
        overviewUlBr[1] = Vector2.Max(overviewUlBr[1], node.Position + range);
        anythingToFrame = true;
      }
    }
    // With nothing to frame, the overview target equals the current view, so no scroll happens and
    // a later restore lands on the same spot.
    if (!anythingToFrame)
    {
      this.overviewOrthoSize = this.beforeOverviewOrthoSize;
      this.overviewPos = this.beforeOverviewPos;
    }
    else
    {
      float vert = Mathf.Abs(overviewUlBr[1].y - overviewUlBr[0].y);
      float horz = Mathf.Abs(overviewUlBr[1].x - overviewUlBr[0].x) / this.view.Aspect;
      this.overviewOrthoSize = vert <= horz ? 0.5f * horz : 0.5f * vert;
      this.overviewPos = 0.5f * (overviewUlBr[0] + overviewUlBr[1]);
      this.view.ScrollToImmediately(this.overviewPos, this.overviewOrthoSize);
    }
  }

  private void PossiblyRestoreView()
  {
    // Restores only when the camera is within 1 unit of the overview position and size. Jumping to
    // a saved view while Shift is held therefore keeps that jump after release.
    if ((this.overviewPos - this.view.Position).sqrMagnitude >= 1f || Mathf.Abs(this.overviewOrthoSize - this.view.OrthoSize) >= 1f)
      return;
    this.view.ScrollToImmediately(this.beforeOverviewPos, this.beforeOverviewOrthoSize);
  }

  /// <summary>
  /// number must be 0–9; removal fires no callback.
  /// </summary>
  public void RemoveLock(int number)
  {
    this.locks[number] = null;
    this.sortLocks();
  }
}
