/*
 * Toggles a debug overlay that persists across scenes and shows the screen resolution and an
 * averaged frame rate; the Unity logger is switched on and off with it. Create makes at most one
 * instance, and Kill destroys it and turns logging off.
 */
using UnityEngine;

public class MobileDebug : MonoBehaviour {

  private string fpsString = string.Empty;
  static MobileDebug instance = null;
  public static bool IsOn { get { return instance != null; } }

  private const int fpsMeasureTicks = 20;
  private int fpsTicks;
  private float fpsAcc;

  private GUIStyle myStyle = null;

  public static void Create() {
    if (instance != null) {
      return;
    }
    var gameObject = new GameObject("MobileDebug");
    DontDestroyOnLoad(gameObject);
    instance = gameObject.AddComponent<MobileDebug>();
    Debug.unityLogger.logEnabled = true;
  }

  public static void Kill() {
    Destroy(instance.gameObject);
    Debug.unityLogger.logEnabled = false;
    instance = null;
  }

  /// <summary>
  /// Averages the instantaneous frame rate over 20 frames. Example: twenty frames of 0.02 s each
  /// add up to 1000, which is shown as FPS: 50.
  /// </summary>
  private void MeasureFPS() {   
    fpsAcc += 1.0f / Time.deltaTime;
    fpsTicks++;    
    if (fpsTicks >= fpsMeasureTicks) {
      fpsString = "FPS: " + Mathf.FloorToInt(fpsAcc / fpsMeasureTicks);
      fpsTicks = 0;
      fpsAcc = 0;
    }
  }

  private void Start() {
    myStyle = new GUIStyle();
    myStyle.fontSize = 24;
  }

  private void Update() {
    MeasureFPS();        
  }

  public void OnGUI() {
    GUILayout.BeginVertical();
    // Flexible space pushes both labels to the bottom of the screen.
    GUILayout.FlexibleSpace();
    GUILayout.Label("" + Screen.width + "x" + Screen.height, myStyle);
    GUILayout.Label(fpsString, myStyle);
    GUILayout.EndVertical();
  }
}
