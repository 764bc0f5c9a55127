/*
 * Hall-of-fame rank, scope flag and response data, sent as JSON.
 */
using System;

[Serializable]
public class JSEnterHof
{
  public int Rank;
  public bool AllTime;
  public HallOfFameResponse HofData;
}
