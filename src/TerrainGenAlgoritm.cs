/*
 * Places TerrainData's nodes one per frame inside a coroutine, growing the terrain radius from the
 * one-player area toward the maximum area as it goes. Each node lands on a randomly chosen ring,
 * either at a plain random spot or at the candidate of highest altitude below 0.75. At the end,
 * MaxRadius is fixed to the grown radius and the playable circle shrinks to the two-player size.
 * The component destroys its own GameObject before handing the result, or null when cancelled, to
 * the callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using MathUtil = Util.Math;

public partial class TerrainGenAlgoritm : MonoBehaviour
{
  public const int AttemptsPerFrame = 2;
  protected bool cancelled;

  private TerrainData terrainData;
  private const float MinNodeSize = 10f;
  /// <summary>
  /// Number of rings the maximum radius is divided into; set to MinNodeSize, that is 10.
  /// </summary>
  private float rings;

  public TerrainGenAlgoritm()
  {
    nodes = new System.Collections.Generic.List<Vector3>();
    rings = MinNodeSize;
  }

  public static TerrainGenAlgoritm GetTemporary()
  {
    var go = new GameObject("TerrainAlgo");
    return go.AddComponent<TerrainGenAlgoritm>();
  }

  public void Cancel()
  {
    cancelled = true;
  }

  /// <summary>
  /// Both the finished and the cancelled paths pass through the wrapper, so the GameObject is
  /// destroyed in either case.
  /// </summary>
  public void Generate(int maxPlayers, float areaPerPlayer, bool symmetric, UnityAction<float> progressCallback, UnityAction<TerrainData> callback)
  {
    StartCoroutine(_generate(maxPlayers, areaPerPlayer, symmetric, progressCallback, (data) =>
    {
      Destroy(gameObject);
      callback(data);
    }));
  }

  /// <summary>
  /// Non-symmetric terrain uses much smaller nodes to suit its lower default threshold.
  /// </summary>
  private float SizeFactor => terrainData.Symmetric ? 1f : 0.025f;

  private IEnumerator _generate(int maxPlayers, float areaPerPlayer, bool symmetric, UnityAction<float> progressCallback, UnityAction<TerrainData> callback)
  {
    var lowerTreshold = symmetric ? TerrainData.DefaultSymTreshold : TerrainData.DefaultTreshold;

    var maxArea = TerrainData.ZeroPlayerArea + maxPlayers * areaPerPlayer;
    var maxRadius = Mathf.Sqrt(maxArea / Mathf.PI);

    var percArea = TerrainData.ZeroPlayerArea + areaPerPlayer;
    var percRadius = Mathf.Sqrt(percArea / Mathf.PI);
    // Spreads the remaining players' area over the nodes. Example: 8 players at 1000 each start at
    // 3500 and add 7000/64 ≈ 109 per node, reaching 10500 after the last node.
    var areaPerNode = (areaPerPlayer * (maxPlayers - 1)) / TerrainData.TerrainSteps;

    terrainData = new TerrainData(lowerTreshold, percRadius, areaPerPlayer, symmetric);
    terrainData.calcBounds();

    for (int i = 0; i < TerrainData.TerrainSteps; i++)
    {
      if (cancelled)
      {
        callback(null);
        yield break;
      }
      progressCallback?.Invoke(percArea / maxArea);

      Vector2 pos;
      if(Random.value < 0.66f)
      {
        pos = RandomTargetPos(RandomRing(maxRadius));
      }
      else
      {
        pos = RandomMediumAltPos(RandomRing(maxRadius));
      }

      AddNode(pos, RandomSize(pos), i);
      percArea += areaPerNode;
      var r = Mathf.Sqrt(percArea / Mathf.PI);
      terrainData.AdjustTreshold(lowerTreshold, r);
      yield return null;
    }

    terrainData.SetMaxRadius(terrainData.CurrentRadius);
    terrainData.AdjustTreshold(lowerTreshold, Mathf.Sqrt((TerrainData.ZeroPlayerArea + 2 * areaPerPlayer) / Mathf.PI));
    callback(terrainData);
  }

  private void AddNode(Vector2 pos, float size, int index)
  {
    terrainData.SetNode(new Vector3(pos.x, pos.y, size), index);
  }

  private float RandomSize(Vector2 pos)
  {
    // Node size grows with distance from centre, kept between 10 and 128 before scaling. Example:
    // distance 60 gives 20, or 0.5 when not symmetric.
    return SizeFactor * Mathf.Max(MinNodeSize, Mathf.Min(128f, pos.magnitude / 3f));
  }

  /// <summary>
  /// Returns a whole multiple of targetRadius/rings, at least one ring, so nodes never sit at the
  /// exact centre.
  /// </summary>
  private float RandomRing(float targetRadius)
  {
    var ringSize = targetRadius / rings;
    return ringSize + Mathf.FloorToInt(Random.value * (rings - 1)) * ringSize;
  }

  /// <summary>
  /// Lands exactly on the ring circle, folded into the positive quadrant for symmetric terrain,
  /// then shifted by half the minimum node size on each axis.
  /// </summary>
  private Vector2 RandomTargetPos(float r)
  {
    var unit = Random.insideUnitCircle.normalized * r;
    return 0.5f * new Vector2(MinNodeSize, MinNodeSize) + (terrainData.Symmetric ? MathUtil.Abs(unit) : unit);
  }

  /// <summary>
  /// The first random candidate is kept when none of the 8 tries has an altitude between 0 and
  /// 0.75.
  /// </summary>
  private Vector2 RandomMediumAltPos(float ring)
  {
    var i = 0;
    var mostMediumAlt = 0f;
    Vector2 candidatePos = RandomTargetPos(ring);
    for(; i < 8; i ++)
    {
      var newCandidate = RandomTargetPos(ring);
      var alt = terrainData.SamplePointAltitude(newCandidate);
      if (alt > mostMediumAlt && alt < 0.75f)
      {
        mostMediumAlt = alt;
        candidatePos = newCandidate;
      }
    }

    return candidatePos;
  }
}
