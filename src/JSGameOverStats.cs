/*
 * Gathers end-of-life statistics from a FungiStatsSampler into public fields that are serialized
 * for the page. The score history becomes one space-separated string, which keeps the payload to a
 * single text field.
 */
using System;
using System.Text;
using UnityEngine;

[Serializable]
public class JSGameOverStats
{
  /// <summary>
  /// Caps the number of graph samples written into GraphPath.
  /// </summary>
  public const int MaxPoints = 100;
  public string KillReasonText;
  public string GraphPath;
  public int TimeAlive;
  public int BestScore;
  public int BestRank;
  public int CellsLeeched;
  public int CellsSpawned;

  public JSGameOverStats(FungiStatsSampler statsSampler, int bestRank)
  {
    // A null sampler only logs an error, leaving every field at its default (null strings, zeros).
    if (statsSampler == null)
    {
      Debug.LogError("Stats sampler is null");
    }
    else
    {
      // An empty reason is sent when a kill was requested; otherwise the fixed text "Out of
      // moves!" is sent.
      this.KillReasonText = statsSampler.KillRequested ? string.Empty : "Out of moves!";
      this.BestRank = bestRank;
      this.TimeAlive = statsSampler.TimeAlive;
      this.BestScore = statsSampler.MaxScore;
      this.CellsLeeched = statsSampler.CellsLeeched;
      this.CellsSpawned = statsSampler.CellsSpawned;
      StringBuilder stringBuilder = new StringBuilder();
      float[] graphOnce = statsSampler.GetGraphOnce();
      for (int index = 0; index < Mathf.Min(MaxPoints, graphOnce.Length); ++index)
      {
        // Truncates downward to three decimals: 1.23456 becomes floor(1234.56) / 1000 = 1.234,
        // while -2.0005 becomes floor(-2000.5) / 1000 = -2.001.
        stringBuilder.Append((Mathf.Floor(graphOnce[index] * 1000f) / 1000f).ToString() + " ");
      }
      // Removes the trailing space; an empty graph has none and gives an empty path.
      if (stringBuilder.Length > 0)
        stringBuilder.Remove(stringBuilder.Length - 1, 1);
      this.GraphPath = stringBuilder.ToString();
    }
  }
}
