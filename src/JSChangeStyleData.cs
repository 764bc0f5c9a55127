/*
 * Player colour channels and name, sent to the page as JSON.
 */
using System;

[Serializable]
public class JSChangeStyleData
{
  public float ColorRed;
  public float ColorGreen;
  public float ColorBlue;
  public string PlayerName;
}
