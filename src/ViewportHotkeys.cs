using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ViewportHotkeys : MonoBehaviour
{
  /// <summary>
  /// Ten slots, one per digit key 0-9; a null slot means that digit has no saved view.
  /// </summary>
  private FungiLocalInputController controller;
  public ViewportLock[] locks = new ViewportLock[10];
  /// <summary>
  /// Same locks as the slots, ordered by OrthoSize from largest to smallest, so the widest view
  /// comes first.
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
    // Both subscriptions are removed again in OnDestroy, so the controller never keeps a destroyed
    // component alive through its events.
    controller.WillDestroy += new Action<FungiController>(this.OnControllerWillDestroy);
    controller.DidSpawnFungi += new Action<FungiController, Fungi>(this.OnFungiSpawn);
  }

  private void OnControllerWillDestroy(FungiController controller) => UnityEngine.Object.Destroy((UnityEngine.Object) this.gameObject);

  private void OnDestroy()
  {
    // Guards against unsubscribing a second time if OnDestroy runs again.
    if (this.isDestroyed)
      return;
    this.controller.WillDestroy -= new Action<FungiController>(this.OnControllerWillDestroy);
    this.controller.DidSpawnFungi -= new Action<FungiController, Fungi>(this.OnFungiSpawn);
    this.isDestroyed = true;
  }

  private void OnFungiSpawn(FungiController controller, Fungi fungi)
  {
    fungi.WillDestroy += new Action<Fungi>(this.OnFungiWillDestroy);
    // A new spawn drops every saved view, since positions saved for the previous life no longer
    // apply.
    this.ResetHotkeys();
  }

  private void OnFungiWillDestroy(Fungi fungi) => fungi.WillDestroy -= new Action<Fungi>(this.OnFungiWillDestroy);

  /// <summary>
  /// Swaps in a fresh array rather than clearing the old one, so anyone still holding the old array
  /// keeps its contents.
  /// </summary>
  private void ResetHotkeys()
  {
    this.locks = new ViewportLock[10];
    this.SortedLocks.Clear();
  }

  /// <summary>
  /// With assign true the digit saves the current view; otherwise it jumps to the saved view, or
  /// reports an empty slot through OnInvalidLockCall.
  /// </summary>
  private void DoKey(int num, bool assign)
  {
    if (assign)
    {
      this.locks[num] = new ViewportLock(this.view, num);
      // Re-sorting after every save keeps SortedLocks in step with the slots.
      this.sortLocks();
      Action<int> onSaveLock = this.OnSaveLock;
      if (onSaveLock == null)
        return;
      onSaveLock(num);
    }
    else if (this.locks[num] != null)
    {
      this.locks[num].Apply(this.view);
      Action<int> onMoveToLock = this.OnMoveToLock;
      if (onMoveToLock == null)
        return;
      onMoveToLock(num);
    }
    else
    {
      Action<int> lockCall = this.OnInvalidLockCall;
      if (lockCall == null)
        return;
      lockCall(num);
    }
  }

  /// <summary>
  /// Insertion sort by OrthoSize, descending. Each lock goes after the last entry that is larger
  /// than it, so equal sizes stay in slot order; for example sizes 5, 20, 10 give 20, 10, 5.
  /// </summary>
  private void sortLocks()
  {
    this.SortedLocks.Clear();
    for (int index = 0; index < this.locks.Length; ++index)
    {
      if (this.locks[index] != null)
      {
        int index1 = 0;
        for (int index2 = 0; index2 < this.SortedLocks.Count; ++index2)
        {
          if ((double) this.locks[index].OrthoSize < (double) this.SortedLocks[index2].OrthoSize)
            index1 = index2 + 1;
        }
        this.SortedLocks.Insert(index1, this.locks[index]);
      }
    }
  }

  private void Update()
  {
    // Checked before the anyKeyDown early return, because releasing a key does not set anyKeyDown.
    if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift))
    {
      this.PossiblyRestoreView();
      Action overviewEnd = this.OnOverviewEnd;
      if (overviewEnd != null)
        overviewEnd();
    }
    if (!Input.anyKeyDown)
      return;
    if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift))
    {
      this.Overview();
      Action overviewStart = this.OnOverviewStart;
      if (overviewStart != null)
        overviewStart();
    }
    // While Shift is held a digit jumps to its saved view; without Shift the digit overwrites that
    // slot.
    bool assign = !Input.GetKey(KeyCode.RightShift) && !Input.GetKey(KeyCode.LeftShift);
    if (Input.GetKeyDown(KeyCode.C))
    {
      if (!((UnityEngine.Object) this.controller != (UnityEngine.Object) null) || !((UnityEngine.Object) this.controller.Fungi != (UnityEngine.Object) null))
        return;
      // Leaves the method when there is no controller or Fungi, so C does nothing while the player
      // is not spawned.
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

  public void GotoLock(int number) => this.DoKey(number, false);

  /// <summary>
  /// Saves the current view, then fits the camera around every saved view and every node grown by
  /// its CappedRange.
  /// </summary>
  private void Overview()
  {
    this.beforeOverviewPos = this.view.Position;
    this.beforeOverviewOrthoSize = this.view.OrthoSize;
    // Starting from +infinity and -infinity lets the first Min/Max take the real values.
    Vector2[] vector2Array = new Vector2[2]
    {
      Vector2.positiveInfinity,
      Vector2.negativeInfinity
    };
    bool flag = false;
    for (int index = 0; index < this.locks.Length; ++index)
    {
      if (this.locks[index] != null)
      {
        Vector2[] ulBr = this.locks[index].GetUlBr(this.view);
        vector2Array[0] = Vector2.Min(vector2Array[0], ulBr[0]);
        vector2Array[1] = Vector2.Max(vector2Array[1], ulBr[1]);
        flag = true;
      }
    }
    if ((UnityEngine.Object) this.controller.Fungi != (UnityEngine.Object) null)
    {
      foreach (Node node in this.controller.Fungi.Nodes)
      {
        Vector2 vector2 = new Vector2((float) node.CappedRange, (float) node.CappedRange);
        vector2Array[0] = Vector2.Min(vector2Array[0], node.Position - vector2);
        vector2Array[1] = Vector2.Max(vector2Array[1], node.Position + vector2);
        flag = true;
      }
    }
    // With nothing to frame, the overview target is set to the current view, so releasing Shift
    // never moves the camera.
    if (!flag)
    {
      this.overviewOrthoSize = this.beforeOverviewOrthoSize;
      this.overviewPos = this.beforeOverviewPos;
    }
    else
    {
      float num1 = Mathf.Abs(vector2Array[1].y - vector2Array[0].y);
      double num2 = (double) Mathf.Abs(vector2Array[1].x - vector2Array[0].x) / (double) this.view.Aspect;
      // Half of whichever extent needs more room. Width is divided by aspect to compare it in
      // height units: 40x10 at aspect 2 gives size 10.
      this.overviewOrthoSize = (double) num1 <= (double) (float) num2 ? 0.5f * (float) num2 : 0.5f * num1;
      this.overviewPos = 0.5f * (vector2Array[0] + vector2Array[1]);
      this.view.ScrollToImmediately(this.overviewPos, this.overviewOrthoSize);
    }
  }

  /// <summary>
  /// Restores the earlier view only if the camera is still within 1 unit of the overview position
  /// and size. If the player moved during the overview, the camera stays where it is.
  /// </summary>
  private void PossiblyRestoreView()
  {
    if ((double) (this.overviewPos - this.view.Position).sqrMagnitude >= 1.0 || (double) Mathf.Abs(this.overviewOrthoSize - this.view.OrthoSize) >= 1.0)
      return;
    this.view.ScrollToImmediately(this.beforeOverviewPos, this.beforeOverviewOrthoSize);
  }

  public void RemoveLock(int number)
  {
    // Only the slot is cleared; no callback fires for a removed lock.
    this.locks[number] = (ViewportLock) null;
    this.sortLocks();
  }
}
