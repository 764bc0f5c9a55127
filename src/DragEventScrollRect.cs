/*
 * A ScrollRect that, after the base drag handling runs, raises optional begin-drag and end-drag
 * callbacks so other code can react to user drags.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

public class DragEventScrollRect : ScrollRect {
  public Action OnBeginDragEvent;
  public Action OnEndDragEvent;
 
  public override void OnBeginDrag(PointerEventData eventData) {
    base.OnBeginDrag(eventData);
    OnBeginDragEvent?.Invoke();
  }
  public override void OnEndDrag(PointerEventData eventData) {
    base.OnEndDrag(eventData);
    OnEndDragEvent?.Invoke();
  }
}
