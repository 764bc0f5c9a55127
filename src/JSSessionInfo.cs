/*
 * Copies the connected server's session, queue, room and protocol strings for the page.
 */
using System;
using Network;

[Serializable]
public class JSSessionInfo
{
  public string GameSessionId;
  public string QueueName;
  public string RoomId;
  public string Protocol;

  public JSSessionInfo(NetworkClientSession session)
  {
    this.GameSessionId = session.ConnectedServerGameSessionId;
    this.QueueName = session.ConnectedServerQueueName;
    this.RoomId = session.ConnectedServerRoomId;
    this.Protocol = session.ConnectedServerProtocol;
  }
}
