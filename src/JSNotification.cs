/*
 * Message sent to the page; NotificationType takes a constant from Type.
 */
using System;

[Serializable]
public class JSNotification
{
  public int NotificationType;
  public string From;
  public string Message;
  public string Color;

  public static class Type { public const int DEFAULT = 0, CHAT = 1, ALERT = 2, SPAWN = 3; }
}
