/*
 * Builds the JSON for saved camera views. Each lock becomes a rectangle given as two corners, each
 * corner a flattened X and Y pair, along with the lock's number.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class JSViewRectPos
{
  public float X;
  public float Y;

  public JSViewRectPos(Vector2 v)
  {
    this.X = v.x;
    this.Y = v.y;
  }
}

[Serializable]
public class JSViewRect
{
  public JSViewRectPos UpperLeft;
  public JSViewRectPos BottomRight;
  public int Number;

  public JSViewRect(ViewportLock viewLock, ViewportController view, int lockNumber)
  {
    // Index 0 is used as the upper-left corner and index 1 as the bottom-right.
    Vector2[] screenUlBrPercent = viewLock.GetScreenUlBrPercent(view);
    this.UpperLeft = new JSViewRectPos(screenUlBrPercent[0]);
    this.BottomRight = new JSViewRectPos(screenUlBrPercent[1]);
    this.Number = lockNumber;
  }
}

[Serializable]
public class JSViewUpdate
{
  public bool Flash;
  public List<JSViewRect> Rects = new List<JSViewRect>();

  /// <summary>
  /// Lists every saved lock in SortedLocks order, with Flash left false.
  /// </summary>
  public JSViewUpdate(ViewportHotkeys hotkeys)
  {
    foreach (ViewportLock sortedLock in hotkeys.SortedLocks)
      this.Rects.Add(new JSViewRect(sortedLock, hotkeys.view, sortedLock.Number));
  }

  /// <summary>
  /// A single lock with Flash set. lockNumber must be 0–9 and locks[lockNumber] must be non-null,
  /// or building the rectangle fails.
  /// </summary>
  public JSViewUpdate(ViewportHotkeys hotkeys, int lockNumber)
  {
    this.Rects.Add(new JSViewRect(hotkeys.locks[lockNumber], hotkeys.view, lockNumber));
    this.Flash = true;
  }
}
