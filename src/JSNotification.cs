using System;

[Serializable]
public class JSNotification
{
  public int NotificationType;
  public string From;
  public string Message;
  public string Color;
}
