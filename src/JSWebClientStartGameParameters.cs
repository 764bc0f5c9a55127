/*
 * Start-up values for the web client, held as serializable fields whose names are the JSON keys.
 */
using System;

[Serializable]
public class JSWebClientStartGameParameters
{
  public string PlayerName;
  public string AccessKey;
  public bool DebugMode;
  public bool FirstTime;
  public string RoomId;
  public string QueueName;
  public bool DevelopmentBuild;
}
