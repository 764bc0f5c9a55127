/*
 * Opens the platform touch keyboard for one chat message and polls its status every frame. When it
 * closes, the typed text goes to the caller's callback, or an empty string on cancel or lost
 * focus, and the component destroys itself. IsOpen stays true from Init until the keyboard closes.
 * The mobile console is told the keyboard height whenever it changes, and zero once the keyboard
 * goes away.
 */
using System;
using UnityEngine;

public class MobileChatInput : MonoBehaviour {
  TouchScreenKeyboard keyb;
  Action<string> callback;
  float prevAreaHeight;


  public static bool IsOpen { get; private set; }

  void Update() {
    // Chat calls Init right after AddComponent, so keyb is already set by the first Update.
    switch (keyb.status) {
      case TouchScreenKeyboard.Status.Visible: {
        if (TouchScreenKeyboard.area.height != prevAreaHeight) {
          prevAreaHeight = TouchScreenKeyboard.area.height;
          Mobile.MobileConsole.Instance.OnKeyboardAppears(false, prevAreaHeight);
        }
        // While the in-session menu is open the keyboard is hidden, but this component stays alive
        // and keeps polling.
        if (Mobile.InSessionMenu.IsOpen) {
          if (keyb.active) {
            keyb.active = false;
          }
        }
      }
      break;
      case TouchScreenKeyboard.Status.Done: {
        callback(keyb.text);
        Destroy(this.gameObject);
        IsOpen = false;
        Mobile.MobileConsole.Instance.OnKeyboardAppears(false, 0);
      }
      break;
      case TouchScreenKeyboard.Status.Canceled:
      case TouchScreenKeyboard.Status.LostFocus: {
        keyb.active = false;
        callback(string.Empty);
        Mobile.MobileConsole.Instance.OnKeyboardAppears(false, 0);
        IsOpen = false;
        Destroy(this.gameObject);
      }
      break;
    }
  }

  public static void Chat(Action<string> callback) {
    var go = new GameObject("MobileChatInput");
    var mobileChatInput = go.AddComponent<MobileChatInput>();
    mobileChatInput.Init(callback);
  }

  private void Init(Action<string> callback) {
    this.callback = callback;
    keyb = TouchScreenKeyboard.Open("",
        TouchScreenKeyboardType.Default,
        false, // autocorrection
        false, // multiline
        false, // secure
        false, // alert
        "Say something",
        GameConstants.MaxChatLength); // max char count
    prevAreaHeight = 0;
    IsOpen = true;
  }
}
