/*
 * A hidden toggle: every eighth press on this element flips the mobile debug overlay and writes
 * its new state into the text.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class VeldeLin : MonoBehaviour, IPointerDownHandler {
  public TMP_Text text;
  private int taps = 0;
  public void OnPointerDown(PointerEventData eventData) {
    taps++;
    if (taps > 7) {
      taps = 0;
      if (MobileDebug.IsOn) {
        text.text = "DEBUG OFF";
        MobileDebug.Kill();
      } else {
        text.text = "DEBUG ON";
        MobileDebug.Create();
      }
    }
  }
}
