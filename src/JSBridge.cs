/*
 * Each game event reaches the page function with the same name. Events come in families for
 * spawning, hovering your own cells, hovering others' cells, hovering food, and camera views. In
 * each family, Start carries a position plus details, Update carries only the details, Move
 * carries only a position, and End carries nothing. The nested classes at the bottom exist only to
 * give the position and detail pairs a JSON shape. Any JavaScript handler that relies on a payload
 * depends on the field names of these classes.
 */
using Util;
using System;
using UnityEngine;

/// <summary>
/// Hooks the game uses to notify the hosting web page: each passes its values to the page through
/// Application.ExternalCall, objects as JSON.
/// </summary>
public class JSBridge
{
  public static void OnGameIsReady(bool supported)
  {
    Application.ExternalCall("OnGameIsReady", supported);
  }

  public static void OnSessionLoading()
  {
    Application.ExternalCall("OnSessionLoading");
  }

  /// <summary>
  /// Only the four connection identifiers copied into JSSessionInfo reach the page, read from the
  /// session at the moment of the call.
  /// </summary>
  public static void OnSessionStarts(Network.NetworkClientSession session)
  {
    Application.ExternalCall("OnSessionStarts", JsonUtility.ToJson(new JSSessionInfo(session)));
  }

  public static void OnQualityChange(bool hq)
  {
    Application.ExternalCall("OnQualityChange", hq);
  }

  public static void OnSessionEnds()
  {
    Application.ExternalCall("OnSessionEnds");
  }

  /// <summary>
  /// Splits the controller colour into its red, green and blue floats, dropping alpha, then
  /// forwards to the JSON overload below.
  /// </summary>
  public static void OnChangeStyle(FungiLocalInputController controller)
  {
    Color color = controller.ControllerColor;
    OnChangeStyle(new JSChangeStyleData { ColorRed = color.r, ColorGreen = color.g, ColorBlue = color.b, PlayerName = controller.PlayerName });
  }

  public static void OnChangeStyle(JSChangeStyleData style)
  {
    Application.ExternalCall("OnChangeStyle", JsonUtility.ToJson(style));
  }

  public static void OnKill(JSGameOverStats stats)
  {
    Application.ExternalCall("OnKill", JsonUtility.ToJson(stats));
  }

  public static void OnCheckmate()
  {
    Application.ExternalCall("OnCheckmate");
  }

  public static void OnSpawn()
  {
    Application.ExternalCall("OnSpawn");
  }

  /// <summary>
  /// The message is a raw string argument, not a JSON object.
  /// </summary>
  public static void OnError(string msg)
  {
    Application.ExternalCall("OnError", msg);
  }

  public static void OnNodeRightMouseDown()
  {
    Application.ExternalCall("OnNodeRightMouseDown");
  }

  /// <summary>
  /// The page receives one object shaped like {X, Y, Info}, with the JSSpawn fields nested under
  /// Info.
  /// </summary>
  public static void OnSpawnStart(float x, float y, JSSpawn spawnInfo)
  {
    Application.ExternalCall("OnSpawnStart", JsonUtility.ToJson(new OnSpawnStartArgs { X = x, Y = y, Info = spawnInfo }));
  }

  public static void OnSpawnUpdate(JSSpawn spawn)
  {
    Application.ExternalCall("OnSpawnUpdate", JsonUtility.ToJson(spawn));
  }

  public static void OnSpawnMove(float x, float y)
  {
    Application.ExternalCall("OnSpawnMove", JsonUtility.ToJson(new SpawnMoveArgs { X = x, Y = y }));
  }

  public static void OnSpawnEnd()
  {
    Application.ExternalCall("OnSpawnEnd");
  }

  public static void OnHoverStart(float x, float y, JSHover hover)
  {
    Application.ExternalCall("OnHoverStart", JsonUtility.ToJson(new OnHoverStartArgs { X = x, Y = y, Info = hover }));
  }

  public static void OnHoverUpdate(JSHover hover)
  {
    Application.ExternalCall("OnHoverUpdate", JsonUtility.ToJson(hover));
  }

  public static void OnHoverMove(float x, float y)
  {
    Application.ExternalCall("OnHoverMove", JsonUtility.ToJson(new HoverMoveArgs { X = x, Y = y }));
  }

  public static void OnHoverEnd()
  {
    Application.ExternalCall("OnHoverEnd");
  }

  /// <summary>
  /// Unlike OnHoverStart, the position goes as two separate numeric arguments and only the hover
  /// details are JSON, so the page function here takes three parameters.
  /// </summary>
  public static void OnHoverOtherStart(float x, float y, JSHoverOther hover)
  {
    Application.ExternalCall("OnHoverOtherStart", x, y, JsonUtility.ToJson(hover));
  }

  public static void OnHoverOtherUpdate(JSHoverOther hover)
  {
    Application.ExternalCall("OnHoverOtherUpdate", JsonUtility.ToJson(hover));
  }

  /// <summary>
  /// Reuses HoverMoveArgs, so the page gets the same {X, Y} shape as from OnHoverMove.
  /// </summary>
  public static void OnHoverOtherMove(float x, float y)
  {
    Application.ExternalCall("OnHoverOtherMove", JsonUtility.ToJson(new HoverMoveArgs { X = x, Y = y }));
  }

  public static void OnHoverOtherEnd()
  {
    Application.ExternalCall("OnHoverOtherEnd");
  }

  /// <summary>
  /// Food has no detail class, so the name and energy sit flat beside the position in one object.
  /// </summary>
  public static void OnHoverFoodStart(float x, float y, string name, int energy)
  {
    Application.ExternalCall("OnHoverFoodStart", JsonUtility.ToJson(new OnHoverFoodStartArgs { X = x, Y = y, Name = name, Energy = energy }));
  }

  /// <summary>
  /// Only the new energy is sent, as a bare int.
  /// </summary>
  public static void OnHoverFoodUpdate(int energy)
  {
    Application.ExternalCall("OnHoverFoodUpdate", energy);
  }

  public static void OnHoverFoodMove(float x, float y)
  {
    Application.ExternalCall("OnHoverFoodMove", JsonUtility.ToJson(new HoverMoveArgs { X = x, Y = y }));
  }

  public static void OnHoverFoodEnd()
  {
    Application.ExternalCall("OnHoverFoodEnd");
  }

  public static void OnChangeCursor(int cursor)
  {
    Application.ExternalCall("OnChangeCursor", cursor);
  }

  public static void OnMigrateStart()
  {
    Application.ExternalCall("OnMigrateStart");
  }

  public static void OnMigrateEndSuccess()
  {
    Application.ExternalCall("OnMigrateEndSuccess");
  }

  public static void OnLeaderboardUpdate(JSLeaderboard lb)
  {
    Application.ExternalCall("OnLeaderboardUpdate", JsonUtility.ToJson(lb));
  }

  public static void OnNotification(JSNotification notification)
  {
    Application.ExternalCall("OnNotification", JsonUtility.ToJson(notification));
  }

  /// <summary>
  /// The colour goes as a hex string from ColorHelper.ColorToHex, whereas OnChangeStyle sends float
  /// channels.
  /// </summary>
  public static void OnWantsChat(string playerName, Color playerColor)
  {
    Application.ExternalCall("OnWantsChat", JsonUtility.ToJson(new OnWantsChatArgs { PlayerName = playerName, PlayerColor = ColorHelper.ColorToHex(playerColor) }));
  }

  public static void OnFullScreenToggle()
  {
    Application.ExternalCall("OnFullScreenToggle");
  }

  /// <summary>
  /// OnViewStart and OnViewUpdate send the same JSViewUpdate payload, so the page tells them apart
  /// only by function name.
  /// </summary>
  public static void OnViewStart(JSViewUpdate viewUpdate)
  {
    Application.ExternalCall("OnViewStart", JsonUtility.ToJson(viewUpdate));
  }

  public static void OnViewUpdate(JSViewUpdate viewUpdate)
  {
    Application.ExternalCall("OnViewUpdate", JsonUtility.ToJson(viewUpdate));
  }

  public static void OnViewEnd()
  {
    Application.ExternalCall("OnViewEnd");
  }

  public static void OnEnterHof(JSEnterHof enterHof)
  {
    Application.ExternalCall("OnEnterHof", JsonUtility.ToJson(enterHof));
  }

  public static void OnIngameTipUpdate(JSBridge.OnIngameTipUpdateArgs data)
  {
    Application.ExternalCall("OnIngameTipUpdate", JsonUtility.ToJson(data));
  }

  /// <summary>
  /// JsonUtility writes the public fields under exactly these names, so renaming a field changes
  /// the JSON key the page reads.
  /// </summary>
  [Serializable]
  public class OnSpawnStartArgs
  {
    public float X;
    public float Y;
    public JSSpawn Info;
  }

  [Serializable]
  public class SpawnMoveArgs
  {
    public float X;
    public float Y;
  }

  [Serializable]
  public class OnHoverStartArgs
  {
    public float X;
    public float Y;
    public JSHover Info;
  }

  [Serializable]
  public class HoverMoveArgs
  {
    public float X;
    public float Y;
  }

  [Serializable]
  public class OnHoverFoodStartArgs
  {
    public float X;
    public float Y;
    public string Name;
    public int Energy;
  }

  [Serializable]
  public class OnWantsChatArgs
  {
    public string PlayerName;
    public string PlayerColor;
  }

  /// <summary>
  /// Each tip is spread across parallel arrays: the same index in X, Y, Description and Visible
  /// describes one tip. Count is filled by the caller and is not checked against the array lengths
  /// here.
  /// </summary>
  [Serializable]
  public class OnIngameTipUpdateArgs
  {
    public int Count;
    public float[] X;
    public float[] Y;
    public string[] Description;
    public int[] Visible;
  }
}
