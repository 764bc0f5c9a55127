using Util;
using System;
using UnityEngine;

/// <summary>
/// Hooks the game uses to notify the hosting web page. Every body here is empty, so a call has no
/// effect.
/// </summary>
public class JSBridge
{
  public static void OnGameIsReady(bool supported)
  {
  }

  public static void OnSessionLoading()
  {
  }

  public static void OnSessionStarts(Network.NetworkClientSession session)
  {
  }

  public static void OnQualityChange(bool hq)
  {
  }

  public static void OnSessionEnds()
  {
  }

  public static void OnChangeStyle(FungiLocalInputController controller)
  {
  }

  public static void OnChangeStyle(JSChangeStyleData style)
  {
  }

  public static void OnKill(JSGameOverStats stats)
  {
  }

  public static void OnCheckmate()
  {
  }

  public static void OnSpawn()
  {
  }

  public static void OnError(string msg)
  {
  }

  public static void OnNodeRightMouseDown()
  {
  }

  public static void OnSpawnStart(float x, float y, JSSpawn spawnInfo)
  {
  }

  public static void OnSpawnUpdate(JSSpawn spawn)
  {
  }

  public static void OnSpawnMove(float x, float y)
  {
  }

  public static void OnSpawnEnd()
  {
  }

  public static void OnHoverStart(float x, float y, JSHover hover)
  {
  }

  public static void OnHoverUpdate(JSHover hover)
  {
  }

  public static void OnHoverMove(float x, float y)
  {
  }

  public static void OnHoverEnd()
  {
  }

  public static void OnHoverOtherStart(float x, float y, JSHoverOther hover)
  {
  }

  public static void OnHoverOtherUpdate(JSHoverOther hover)
  {
  }

  public static void OnHoverOtherMove(float x, float y)
  {
  }

  public static void OnHoverOtherEnd()
  {
  }

  public static void OnHoverFoodStart(float x, float y, string name, int energy)
  {
  }

  public static void OnHoverFoodUpdate(int energy)
  {
  }

  public static void OnHoverFoodMove(float x, float y)
  {
  }

  public static void OnHoverFoodEnd()
  {
  }

  public static void OnChangeCursor(int cursor)
  {
  }

  public static void OnMigrateStart()
  {
  }

  public static void OnMigrateEndSuccess()
  {
  }

  public static void OnLeaderboardUpdate(JSLeaderboard lb)
  {
  }

  public static void OnNotification(JSNotification notification)
  {
  }

  /// <summary>
  /// The colour goes over as a Color, while OnWantsChatArgs carries it as a string.
  /// </summary>
  public static void OnWantsChat(string playerName, Color playerColor)
  {
  }

  public static void OnFullScreenToggle()
  {
  }

  public static void OnViewStart(JSViewUpdate viewUpdate)
  {
  }

  public static void OnViewUpdate(JSViewUpdate viewUpdate)
  {
  }

  public static void OnViewEnd()
  {
  }

  public static void OnEnterHof(JSEnterHof enterHof)
  {
  }

  public static void OnIngameTipUpdate(JSBridge.OnIngameTipUpdateArgs data)
  {
  }

  /// <summary>
  /// The Args classes keep the shape of the hook parameters, so several values can be serialised as
  /// one object.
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
  /// Parallel arrays, each meant to have Count entries; Visible is an int per tip.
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
