/*
 * Models a 2D terrain as a scalar altitude field built from 64 weighted nodes. A point counts as
 * open ground when its altitude is below Treshold. Point, line and safe-edge samplers read that
 * field, and the spawn pickers build on them. Approach, MaximizeArea and AdjustTreshold grow or
 * shrink the playable circle. BuildMap bakes the field, measured against MaxRadius, into a byte
 * texture; after that SampleMap and SampleMapLine read the bytes instead of summing nodes.
 * Changing nodes or the radius clears ShouldCutCache, because cached cut results depend on both.
 */
using static Network.Commands;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using MathUtil = Util.Math;
using Misc = Util.Misc;

public class TerrainData
{
  /// <summary>
  /// Lower altitude thresholds the generator chooses for symmetric and non-symmetric terrain; the
  /// threshold passed in becomes Treshold.
  /// </summary>
  public const float DefaultSymTreshold = 1.1f;
  public const float DefaultTreshold = 0.01f;
  /// <summary>
  /// Area when every possible player slot is counted, using the same formula as AreaForPlayers.
  /// </summary>
  public float MaxAreaEver => ZeroPlayerArea + GameConstants.MaxPlayersEver * AreaPerPlayer;
  public const float ZeroPlayerArea = 2500f;
  public const int TerrainSteps = 64;
  /// <summary>
  /// Step lengths in world units for line walks and safe-edge checks; a smaller step samples more
  /// points along a line and costs more node sums.
  /// </summary>
  public const float ShouldCutPrecision = 2f;
  public const float DefaultLineSamplePrecision = 0.25f;
  public const float RefineObscructionsPrecision = 0.25f;
  public const float RoughLineSamplePrecision = 2f;
  public const float DefaultBoundsPrecision = 5f;
  public const float DefaultAreaPrecision = 2.5f;
  public const float DefaultBoundsRandomEdgeOffset = 5f;
  public const float SafeEdgePrecision = 4f;
  public const float MaxBoundsHalfSize = 500f;
  public const long MaxBoundsSizeSquared = 1000000L;
  public const float PathFindingSamplePrecision = 4f;

  public Action<float> OnUpperTresholdChange;
	
  public float AreaPerPlayer = GameConstants.DefaultAreaPerPlayer;
  /// <summary>
  /// Parallel arrays holding each node's centre (X, Y) and size (R), all of length TerrainSteps;
  /// GetNode and SetNode pack them into a Vector3 with size as z.
  /// </summary>
  public float[] X = new float[TerrainSteps];
  public float[] Y = new float[TerrainSteps];
  public float[] R = new float[TerrainSteps];
  /// <summary>
  /// One degree expressed in radians; the edge search multiplies degree values by it to convert
  /// them back to radians.
  /// </summary>
  private const float approachPrecision = Mathf.Deg2Rad * 1f;
  public bool Symmetric { get; private set; }

  public float AreaForPlayers(int players)
  {
    return ZeroPlayerArea + players * AreaPerPlayer;
  }
  
  private int mapSize;
  private int mapUpsampling;
  private bool hasMap;
  private byte[] rawMap;
  /// <summary>
  /// Maps a hashed position to the range at which ShouldCut last found a blocked ray. Only positive
  /// results are stored.
  /// </summary>
  private Dictionary<int, int> ShouldCutCache = new Dictionary<int, int>();
  
  /// <summary>
  /// Leaves the node arrays zeroed and MaxRadius at 0; the generator sets nodes one by one and
  /// calls SetMaxRadius once it finishes.
  /// </summary>
  public TerrainData(float lowerTreshold, float currentRadius, float areaPerPlayer, bool symmetric = false)
  {
    Treshold = lowerTreshold;
    CurrentRadius = currentRadius;
    AreaPerPlayer = areaPerPlayer;
    Symmetric = symmetric;
  }

  /// <summary>
  /// Reads the first TerrainSteps entries of options.Nodes, so the message must carry at least that
  /// many. This is the inverse of GetOptionsMsg.
  /// </summary>
  public TerrainData(TerrainOptionsMsg options, bool buildMap = true)
  {
    for (var i = 0; i < TerrainSteps; i++)
    {
      X[i] = options.Nodes[i].x;
      Y[i] = options.Nodes[i].y;
      R[i] = options.Nodes[i].z;
    }

    Treshold = options.LowerTreshold;
    CurrentRadius = options.CurrentRadius;
    MaxRadius = options.MaxRadius;
    AreaPerPlayer = options.AreaPerPlayer;
    Symmetric = options.Symmetric;

    calcBounds();

    if (buildMap)
      BuildMap();
  }

  /// <summary>
  /// Copies the bounds as stored instead of recomputing them, and skips map building unless asked,
  /// so the copy starts without a baked map.
  /// </summary>
  public TerrainData(TerrainData source, bool buildMap = false)
  {
    Array.Copy(source.X, X, X.Length);
    Array.Copy(source.Y, Y, Y.Length);
    Array.Copy(source.R, R, R.Length);
    Treshold = source.Treshold;
    CurrentRadius = source.CurrentRadius;
    UpperLeft = source.UpperLeft;
    BottomRight = source.BottomRight;
    MaxRadius = source.MaxRadius;
    AreaPerPlayer = source.AreaPerPlayer;
    Symmetric = source.Symmetric;

    if (buildMap)
      BuildMap();
  }

  /// <summary>
  /// Clears the cut cache, since moving or resizing a node changes which rays are blocked.
  /// </summary>
  public void SetNode(Vector3 node, int index)
  {
    X[index] = node.x;
    Y[index] = node.y;
    R[index] = node.z;
    ShouldCutCache.Clear();
  }

  public Vector3 GetNode(int index)
  {
    return new Vector3(X[index], Y[index], R[index]);
  }

  /// <summary>
  /// Clamps r to GameConstants.MaxTerrainRadius.
  /// </summary>
  public void SetMaxRadius(float r)
  {
    MaxRadius = Mathf.Min(GameConstants.MaxTerrainRadius, r);
  }

  public Vector2 UpperLeft { get; protected set; }
  public Vector2 BottomRight { get; protected set; }
  public float Treshold { get; protected set; }
  public float CurrentRadius { get; protected set; }
  public float MaxRadius { get; protected set; }

  public TerrainOptionsMsg GetOptionsMsg()
  {
    var nodes = new Vector3[TerrainSteps];
    for (var i = 0; i < TerrainSteps; i++)
      nodes[i] = new Vector3(X[i], Y[i], R[i]);

    return new TerrainOptionsMsg() {
      LowerTreshold = Treshold, CurrentRadius = CurrentRadius,
      Nodes = nodes, MaxRadius = MaxRadius, AreaPerPlayer = AreaPerPlayer,
      Symmetric = Symmetric
    };
  }

  /// <summary>
  /// Does nothing when both values are unchanged, so listeners and the cache see no change. The
  /// stored radius is clamped to MaxTerrainRadius, but listeners receive the radius as passed.
  /// </summary>
  public void AdjustTreshold(float treshold, float radius, bool recalcBounds = true)
  {
    if (Treshold == treshold && CurrentRadius == radius)
      return;

    Treshold = treshold;

    CurrentRadius = Mathf.Min(GameConstants.MaxTerrainRadius, radius);
    if (recalcBounds)
      calcBounds();
    ShouldCutCache.Clear();
    OnUpperTresholdChange?.Invoke(radius);
  }

  public void calcBounds()
  {
    UpperLeft = new Vector2(-CurrentRadius, -CurrentRadius);
    BottomRight = new Vector2(CurrentRadius, CurrentRadius);
  }

  public float GetArea()
  {
    return CurrentRadius * CurrentRadius * (float) Math.PI;
  }

  /// <summary>
  /// Returns true when the point is open. The sum is taken at the point folded into the positive
  /// quadrant when Symmetric, so every node is mirrored into all four quadrants.
  /// </summary>
  public bool SamplePoint(Vector2 point)
  {
    float altitude = 0f;
    Vector2 ipoint = Symmetric ? MathUtil.Abs(point) : point;
    
    for (var i = 0; i < TerrainSteps; i++)
    {
      // Each node adds R/(R+d²): 1 at its centre, and 0.5 where d² equals R. Example: R=10 at
      // distance 30 adds 10/910 ≈ 0.011, already above the 0.01 default threshold on its own.
      var distance = R[i] + MathUtil.DistanceSquared(ipoint, X[i], Y[i]);
      var a = R[i] / distance;
      altitude += a;
    }

    // Outside CurrentRadius the squared overshoot is added. Example: radius 50 and a point at 51
    // add 2601−2500 = 101, so anything past the rim is blocked for any threshold used here.
    altitude += Mathf.Max(0f, point.SqrMagnitude() - CurrentRadius * CurrentRadius);
    return altitude < Treshold;
  }

  public float GetPoint(Vector2 point)
  {
    float altitude = 0f;
    Vector2 ipoint = Symmetric ? MathUtil.Abs(point) : point;
    for (var i = 0; i < TerrainSteps; i++)
    {
      var distance = R[i] + MathUtil.DistanceSquared(ipoint, X[i], Y[i]);
      var a = R[i] / distance;
      altitude += a;
    }

    altitude += Mathf.Max(0f, point.SqrMagnitude() - CurrentRadius * CurrentRadius);

    return altitude;
  }

  /// <summary>
  /// Measures the rim penalty against MaxRadius instead of CurrentRadius. BuildMap bakes this value
  /// so the texture covers the largest circle the terrain can grow to.
  /// </summary>
  public float GetMaxRadiusPoint(Vector2 point)
  {
    float altitude = 0f;
    Vector2 ipoint = Symmetric ? MathUtil.Abs(point) : point;
    for (var i = 0; i < TerrainSteps; i++)
    {
      var distance = R[i] + MathUtil.DistanceSquared(point, X[i], Y[i]);
      var a = R[i] / distance;
      altitude += a;
    }

    altitude += Mathf.Max(0f, point.SqrMagnitude() - MaxRadius * MaxRadius);

    return altitude;
  }

  /// <summary>
  /// Node sum only, with no rim penalty, so points outside CurrentRadius can still count as open.
  /// </summary>
  public bool SamplePointOnlyLower(float x, float y)
  {
    var alt = 0f;
    var xSym = Symmetric ? Mathf.Abs(x) : x;
    var ySym = Symmetric ? Mathf.Abs(y) : y;

    for (var i = 0; i < TerrainSteps; i++)
    {
      var distance = R[i] + MathUtil.DistanceSquared(xSym, ySym, X[i], Y[i]);
      var a = R[i] / distance;
      alt += a;
    }

    return alt < Treshold;
  }
  
  public bool SamplePoint(float x, float y)
  {
    var alt = 0f;
    var xSym = Symmetric ? Mathf.Abs(x) : x;
    var ySym = Symmetric ? Mathf.Abs(y) : y;

    for (var i = 0; i < TerrainSteps; i++)
    {
      var distance = R[i] + MathUtil.DistanceSquared(xSym, ySym, X[i], Y[i]);
      var a = R[i] / distance;
      alt += a;
    }

    alt += Mathf.Max(0f, x * x + y * y - CurrentRadius * CurrentRadius);

    return alt < Treshold;
  }

  /// <summary>
  /// Raw node altitude without the rim penalty; the spawn pickers and the generator rank candidates
  /// by it.
  /// </summary>
  public float SamplePointAltitude(Vector2 point)
  {
    float alt = 0f;
    Vector2 ipoint = Symmetric ? MathUtil.Abs(point) : point;

    for (var i = 0; i < TerrainSteps; i++)
    {
      var distance = R[i] + MathUtil.DistanceSquared(ipoint, X[i], Y[i]);
      var a = R[i] / distance;
      alt += a;
    }

    return alt;
  }

  /// <summary>
  /// Draws up to 1001 uniform points in the current circle and returns the first one that passes
  /// the safe-edge test; otherwise it logs and returns the origin.
  /// </summary>
  public Vector2 RandomPosition
  {
    get
    {
      var i = 0;
      Vector2 random;

      do
      {
        i += 1;
        random = UnityEngine.Random.insideUnitCircle * CurrentRadius;

        if (SamplePointSafeEdge(random))
          return random;
      } while (i <= 1000);

      Debug.LogWarning("Couldn't find random position in time, terrainData might be empty");
      return Vector2.zero;
    }
  }

  /// <summary>
  /// Counts at least two controllers. Example: AreaPerPlayer 1000 with one controller gives
  /// 2500+2000 = 4500, and WantsRadius returns sqrt(4500/π) ≈ 37.8.
  /// </summary>
  public float WantsArea(float controllerCount)
  {
    return ZeroPlayerArea + AreaPerPlayer * Mathf.Max(2, controllerCount);
  }

  public float WantsRadius(float controllerCount)
  {
    return Mathf.Sqrt(WantsArea(controllerCount) / Mathf.PI);
  }

  public float ApproachPlayerOptimum(int controllerCount, UnitManager unitManager, FungiController lostController = null)
  {
    ShouldCutCache.Clear();
    return Approach(WantsArea(controllerCount), unitManager, lostController);
  }

  /// <summary>
  /// Resizes the circle so it holds targetArea but never cuts off an existing node. Nodes belonging
  /// to lostController's Fungi key are ignored, so its units do not hold the rim open.
  /// </summary>
  public float Approach(float targetArea, UnitManager unitManager, FungiController lostController = null)
  {
    ShouldCutCache.Clear();
    float maxR = 0f;
    int excludeKey = -1;
    if (lostController != null && lostController.Fungi != null)
    {
      excludeKey = lostController.Fungi.Key;
    }
    foreach (var node in unitManager.AllNodes.Values)
      if (node.Fungi.Key != excludeKey)
        maxR = Mathf.Max(maxR, node.Position.SqrMagnitude());

    // The farthest remaining node plus 8 units, or the target radius, whichever is larger.
    // Treshold is kept, and AdjustTreshold clamps the result and refreshes the bounds.
    var newR = Mathf.Max(Mathf.Sqrt(maxR) + 8f, Mathf.Sqrt(targetArea / Mathf.PI));
    AdjustTreshold(Treshold, newR);
    return GetArea();
  }

  public float MaximizeArea()
  {
    AdjustTreshold(Treshold, MaxRadius);
    return GetArea();
  }

  /// <summary>
  /// Walks from origin toward target in precisionStep world units. It skips origin itself and
  /// returns false with the first blocked point; true means every sample was open and outPos is
  /// zero.
  /// </summary>
  public bool SampleLine(Vector2 origin, Vector2 target, float precisionStep, out Vector2 outPos)
  {
    float pos = 0f;
    float step = precisionStep / Vector2.Distance(origin, target);
    while (pos < 1f)
    {
      // The last sample can pass the target. Example: distance 10 and step 4 give fractions 0.4,
      // 0.8, 1.2, so the final point lies 2 units beyond target.
      pos += step;
      Vector2 point = Vector2.LerpUnclamped(origin, target, pos);
      if (!SamplePoint(point))
      {
        outPos = point;
        return false;
      }
    }
    outPos = Vector2.zero;
    return true;
  }

  /// <summary>
  /// Same walk against the baked texture, falling back to the node sum until BuildMap has finished.
  /// </summary>
  public bool SampleMapLine(Vector2 origin, Vector2 target, float precisionStep, out Vector2 outPos)
  {
    if (!hasMap)
      return SampleLine(origin, target, precisionStep, out outPos);

    float pos = 0f;
    float step = precisionStep / Vector2.Distance(origin, target);
    while (pos < 1f)
    {
      pos += step;
      Vector2 point = Vector2.LerpUnclamped(origin, target, pos);
      if (!SampleMap(point))
      {
        outPos = point;
        return false;
      }
    }
    outPos = Vector2.zero;
    return true;
  }

  public bool RoughValidateLine(Vector2 origin, Vector2 target)
  {
    Vector2 outPos;
    return SampleMapLine(origin, target, RoughLineSamplePrecision, out outPos);
  }

  /// <summary>
  /// Mirror of SampleLine: it returns false at the first open point and reports it in inPos.
  /// </summary>
  public bool InverseSampleLine(Vector2 origin, Vector2 target, float precisionStep, out Vector2 inPos)
  {
    float pos = 0f;
    float step = precisionStep / Vector2.Distance(origin, target);
    while (pos < 1f)
    {
      pos += step;
      Vector2 point = Vector2.LerpUnclamped(origin, target, pos);
      if (SamplePoint(point))
      {
        inPos = point;
        return false;
      }
    }
    inPos = Vector2.zero;
    return true;
  }

  /// <summary>
  /// Requires the point and the four diagonal corners SafeEdgePrecision away on each axis to be
  /// open, keeping picks clear of nearby walls.
  /// </summary>
  public virtual bool SamplePointSafeEdge(Vector2 point)
  {
    return 
      SamplePoint(point) && 
      SamplePoint(point + new Vector2(-SafeEdgePrecision, -SafeEdgePrecision)) &&
      SamplePoint(point + new Vector2(SafeEdgePrecision, -SafeEdgePrecision)) &&
      SamplePoint(point + new Vector2(SafeEdgePrecision, SafeEdgePrecision)) &&
      SamplePoint(point + new Vector2(-SafeEdgePrecision, SafeEdgePrecision));
  }

  /// <summary>
  /// Samples a square of half-width range around origin. The first safe point meeting condition
  /// wins; after ignoreConditionAfter safe points fail it, the latest safe one is returned anyway.
  /// With 0 or 1, the first safe point is always returned.
  /// </summary>
  public virtual Vector2 ConditionalRandomPosition(Vector2 origin, float range, int ignoreConditionAfter, Predicate<Vector2> condition)
  {
    var i = 0;
    var fails = 0;
    Vector2 pos;
    do
    {
      i += 1;
      pos = new Vector2(UnityEngine.Random.Range(origin.x - range, origin.x + range), UnityEngine.Random.Range(origin.y - range, origin.y + range));
      if (SamplePointSafeEdge(pos))
      {
        if (condition(pos))
          return pos;

        fails += 1;
        if (fails >= ignoreConditionAfter)
          return pos;
      }
    }
    while (i <= 1000);
    // didnt find condition in time return anything
    return pos;
  }

  /// <summary>
  /// Best of 16 RandomPosition draws by node altitude. The origin fallback of RandomPosition can be
  /// among them.
  /// </summary>
  public Vector2 RandomLowAltitudePosition {
    get
    {
      var lowestAlt = float.PositiveInfinity;
      var lowestAltPos = Vector2.zero;
      for (var i = 0; i < 16; i++) {
        var pos = RandomPosition;
        var alt = SamplePointAltitude(pos);
        if (alt < lowestAlt)
        {
          lowestAltPos = pos;
          lowestAlt = alt;
        }
      }
      return lowestAltPos;
    }
  }
  
  public Vector2 RandomHighAltitudePosition {
    get
    {
      var highestAlt = float.NegativeInfinity;
      var highestAltPos = Vector2.zero;
      for (var i = 0; i < 16; i++) {
        var pos = RandomPosition;
        var alt = SamplePointAltitude(pos);
        if (alt > highestAlt)
        {
          highestAltPos = pos;
          highestAlt = alt;
        }
      }
      return highestAltPos;
    }
  }

  /// <summary>
  /// Tries 8 random directions. Each walks inward from checkDistance toward origin, and the
  /// direction whose first open point lies farthest from origin is kept. Walks that find no open
  /// point are ignored, leaving the initial random direction if none qualifies.
  /// </summary>
  public Vector2 RandomLikelyBlockedDirection(Vector2 origin, float checkDistance)
  {
    var best = 0f;
    var bestDir = UnityEngine.Random.insideUnitCircle.normalized;
    for (int i = 0; i < 8; i ++)
    {
      var dir = UnityEngine.Random.insideUnitCircle.normalized;
      Vector2 s;
      if (!InverseSampleLine(origin + dir * checkDistance, origin, TerrainData.DefaultLineSamplePrecision, out s))
      {
        var dist = MathUtil.DistanceSquared(origin, s);
        if (dist > best)
        {
          best = dist;
          bestDir = dir;
        }
      }
    }
    return bestDir;
  }

  public bool InBoundsSafeEdge(Vector2 pos)
  {
    return SamplePointSafeEdge(pos);
  }

  /// <summary>
  /// True when a blocked point lies within flooredRange of pos along rays about every 30 degrees,
  /// read from the map when it exists. A cached hit needs the same hash and the same range.
  /// </summary>
  public bool ShouldCut(Vector2 pos, int flooredRange)
  {
    var hash = Misc.HashVector2(pos);
    if (ShouldCutCache.ContainsKey(hash) && ShouldCutCache[hash] == flooredRange)
      return true;
    var step = (float) (Math.PI / 6.0);
    var didFindOut = false;
    for (var p = 0f; p < Math.PI * 2; p += step)
    {
      var outer = pos + flooredRange * new Vector2(Mathf.Cos(p), Mathf.Sin(p));
      Vector2 outPos;
      if (!SampleMapLine(pos, outer, TerrainData.ShouldCutPrecision, out outPos))
      {
        didFindOut = true;
        break;
      }
    }

    if (didFindOut)
    {
      ShouldCutCache[hash] = flooredRange;
      return true;
    }
    return false;
  }

  /// <summary>
  /// Bisects between the angles pOrigin and pEdge in radians. It casts a ray of maxRangeEver at the
  /// midpoint and moves pOrigin there when the ray is clear, pEdge when it is blocked, then
  /// recurses.
  /// </summary>
  private float ApproachEdge(Vector2 center, float pOrigin, float pEdge, float maxRangeEver)
  {
    float originDeg = pOrigin * Mathf.Rad2Deg;
    float edgeDeg = pEdge * Mathf.Rad2Deg;

    var newP = Mathf.LerpAngle(originDeg, edgeDeg, 0.5f);
    // LerpAngle works in degrees; the midpoint is converted back to radians before building the
    // ray.
    var pTo360 = approachPrecision * newP;

    Vector2 outer = center + maxRangeEver * new Vector2(Mathf.Cos(pTo360), Mathf.Sin(pTo360));

    Vector2 outPos;
    if (SampleLine(center, outer, TerrainData.DefaultLineSamplePrecision, out outPos))
    {
      pOrigin = pTo360;
    }
    else
    {
      pEdge = pTo360;
    }

    // The stop test compares the angles from before this step's update.
    if (Mathf.Abs(Mathf.DeltaAngle(originDeg, edgeDeg)) < approachPrecision)
      return pTo360;
    return ApproachEdge(center, pOrigin, pEdge, maxRangeEver);
  }

  /// <summary>
  /// Searches both sides of pStart within sliceSize and returns the centre angle between the two
  /// edges in x, half their angular width in y, and in z the squared distance from center to the
  /// first blocked point along the centre ray, or to the world origin when that ray is clear.
  /// </summary>
  private Vector4 ApproachEdges(Vector2 center, float pStart, float maxRangeEver, float sliceSize)
  {
    Vector2 outer = center + maxRangeEver * new Vector2(Mathf.Cos(pStart), Mathf.Sin(pStart));
    Vector2 lOut;
    SampleLine(center, outer, TerrainData.DefaultLineSamplePrecision, out lOut);

    var l = ApproachEdge(center, pStart, pStart + sliceSize, maxRangeEver);
    var r = ApproachEdge(center, pStart, pStart - sliceSize, maxRangeEver);
    var newP = approachPrecision * Mathf.LerpAngle(l * Mathf.Rad2Deg, r * Mathf.Rad2Deg, 0.5f);

    Vector2 newer = center + maxRangeEver * new Vector2(Mathf.Cos(newP), Mathf.Sin(newP));
    Vector2 pOut;
    SampleLine(center, newer, TerrainData.DefaultAreaPrecision, out pOut);
    var newdist = MathUtil.DistanceSquared(center, pOut);

    return new Vector4(newP,
                        Math.Abs(0.5f * approachPrecision * Mathf.DeltaAngle(l * Mathf.Rad2Deg, r * Mathf.Rad2Deg)),
                        newdist);
  }

  public Texture2D Map { get; private set; }

  /// <summary>
  /// Builds the map at once, running the steps of the coroutine below without waiting.
  /// </summary>
  public void BuildMap()
  {
    var build = BuildMap(MaxRadius, null, null, null, false);
    while (build.MoveNext()) { }
  }

  /// <summary>
  /// Coroutine that bakes the field into Map and rawMap, then sets hasMap so the map samplers
  /// switch over. It yields whenever a column pass exceeds GameConstants.BuildMapBreatheMs.
  /// </summary>
  public IEnumerator BuildMap(float maxRadius, Action doneCallback, Action failCallback, Action<float> progressCallback, bool breathe = true)
  {
    yield return new WaitForSeconds(GameConstants.BuildMapDelaySeconds);

    mapUpsampling = GameOptions.MapUpsampling;
    // Symmetric terrain stores only the positive quadrant, so its side is maxRadius instead of the
    // diameter. Example: radius 100 at upsampling 4 gives 800 pixels; with a 512 limit, upsampling
    // drops to 3 (600) and then 2 (400).
    mapSize = Mathf.FloorToInt((Symmetric ? maxRadius : 2 * maxRadius) * mapUpsampling);
    while (mapSize > GameConstants.MaxMapSize && mapUpsampling > 0)
    {
      mapUpsampling -= 1;
      mapSize = Mathf.FloorToInt((Symmetric ? maxRadius : 2 * maxRadius) * mapUpsampling);
      Debug.Log("Upsampling too high for GPU limit, trying: " + mapUpsampling);
    }

    // Reaching zero means even one pixel per unit exceeds the limit; the failure callback runs and
    // no map is built.
    if (mapUpsampling == 0)
    {
      Debug.Log("Terrain size is too large to create map texture");
      failCallback?.Invoke();
      yield break;
    }

    Map = new Texture2D(mapSize, mapSize, TextureFormat.Alpha8, false);

    rawMap = new byte[mapSize * mapSize];

    var stopwatch = Stopwatch.StartNew();
    int xBegin = 0, xEnd = mapSize;
    for (int x = xBegin; x < xEnd; x++)
    {
      // Columns are filled in the outer loop so progress can be reported as x / mapSize between
      // yields.
      for (int y = 0; y < mapSize; y++)
        rawMap[MapPointToMapIndex(x, y)] = MaxRadiusSampleToAlpha(MapPointToWorldPoint(x, y));

      if (stopwatch.ElapsedMilliseconds > GameConstants.BuildMapBreatheMs)
      {
        stopwatch.Restart();
        progressCallback?.Invoke((float)x / mapSize);
        yield return null;
      }
    }

    // Alpha8 holds one byte per pixel, matching the rawMap layout of x + mapSize·y.
    Map.LoadRawTextureData(rawMap);
    Map.wrapMode = TextureWrapMode.Clamp;
    Map.Apply();
    hasMap = true;
    doneCallback?.Invoke();
  }

  /// <summary>
  /// Pixel to world mapping. Symmetric maps start at the world origin; otherwise the square is
  /// centred on it. Example: size 800 at upsampling 4 maps pixel (0,0) to (−100,−100) and (400,400)
  /// to the origin.
  /// </summary>
  Vector2 MapPointToWorldPoint(int x, int y)
  {
    if (Symmetric)
    {
      return new Vector2(x, y) / mapUpsampling;
    }
    else
    {
      return new Vector2(x - mapSize / 2, y - mapSize / 2) / mapUpsampling;
    }
  }

  int MapPointToMapIndex(int x, int y)
  {
    return x + mapSize * y;
  }

  /// <summary>
  /// Inverse of MapPointToWorldPoint; symmetric lookups fold the point into the positive quadrant
  /// first. The index is not clamped, so callers need points inside the mapped square.
  /// </summary>
  int WorldPointToMapIndex(Vector2 worldPoint)
  {
    if (Symmetric)
    {
      Vector2 p = MathUtil.Abs(worldPoint);
      int x = Mathf.FloorToInt(p.x * mapUpsampling);
      int y = Mathf.FloorToInt(p.y * mapUpsampling);
      return MapPointToMapIndex(x, y);
    }
    else
    {
      int x = (int)(mapUpsampling * worldPoint.x + mapSize / 2);
      int y = (int)(mapUpsampling * worldPoint.y + mapSize / 2);
      return MapPointToMapIndex(x, y);
    }
  }

  byte GetMap(int x, int y)
  {
    return rawMap[MapPointToMapIndex(x, y)];
  }

  byte GetMap(Vector2 worldPoint)
  {
    return rawMap[WorldPointToMapIndex(worldPoint)];
  }

  byte SampleToAlpha(Vector2 point)
  {
    var sample = GetPoint(point);
    // Open samples fade by the 16th power of sample/Treshold. Example: 0.5 gives about 0.004 and
    // stores 0, while 0.99 gives about 0.85 and stores 217; a sample equal to Treshold stores 255,
    // matching SamplePoint's strict comparison.
    if (!(sample > Treshold))
      return (byte) (byte.MaxValue * MathUtil.UintPow(sample / Treshold, 16));
    return byte.MaxValue;
  }

  byte MaxRadiusSampleToAlpha(Vector2 point)
  {
    var sample = GetMaxRadiusPoint(point);
    if (!(sample > Treshold))
      return (byte) (byte.MaxValue * MathUtil.UintPow(sample / Treshold, 16));
    return byte.MaxValue;
  }

  /// <summary>
  /// Only the value 255 is blocked, so any lower byte reads as open, matching the texture built by
  /// MaxRadiusSampleToAlpha.
  /// </summary>
  public bool SampleMap(Vector2 worldPoint)
  {
    return GetMap(worldPoint) < byte.MaxValue;
  }
}
