/*
 * Ties a TerrainData instance to a game session and relays its results to gameplay and rendering
 * code. The static factories create a child GameObject under the session and build the data,
 * optionally starting a map-building coroutine whose callbacks are forwarded through OnMapReady,
 * OnMapFailed and OnMapProgress. They then run either server or client setup. On the server the
 * component counts controllers through session listeners and recomputes the terrain area whenever
 * one joins or leaves, unless a manual override is active, raising OnServerShouldSendResizeMsg
 * after each resize. The gameplay helpers draw random positions from
 * TerrainData.ConditionalRandomPosition and keep the best of several samples, scored by distance
 * to units or by energy density.
 */
using Network;
using static Network.Commands;
using System;
using System.Collections.Generic;
using UnityEngine;
using Util;

//Terrain has blobs describing it's shape.
//This is useful for several reasons:
//1. To determine the size/shape of the terrain from math, and check for if nodes, units, food or similar are out of bounds
//2. The shader that renders the game can simply render blobs instead of loading an actual image.
//This also means that the terrain stays crips at all resolutions (since there isn't an image to downsample)

//Terrain arrays are padded to 64 values always
public class FungiTerrain : MonoBehaviour, ITerrainEvents
{
    protected Session session;
    TerrainOptionsMsg options;

    public Action<FungiTerrain> WillDestroy;

    public const float MaxEverSize = 10000f;


    //Build map progress listener
    public Action OnMapReady;
    public Action OnMapFailed;
    public Action<float> OnMapProgress;

    /// <summary>
    /// Server-side factory: whether a renderer is added is chosen by the caller, and the session's
    /// controller events are subscribed in InitServer.
    /// </summary>
    public static FungiTerrain Create(TerrainOptionsMsg options, Session session, bool renderer, bool dontBuildMapOverride = false)
    {
        var go = new GameObject("Terrain");
        var terrain = go.AddComponent<FungiTerrain>();
        terrain.gameObject.transform.SetParent(session.transform);
        // The map is built only when a renderer is wanted, GameOptions.BuildMap is on and the
        // caller did not pass dontBuildMapOverride; for example, dontBuildMapOverride set to true
        // skips map building regardless of the other two.
        if (!terrain.InitBaseAndGenerator(options, session, !dontBuildMapOverride && renderer && GameOptions.BuildMap))
            //Map generation failed, terrain is in undefined state, no errors are thrown to alert user,
            return null;

        terrain.InitServer(options, renderer, session);

        return terrain;
    }

    /// <summary>
    /// Client-side factory: a renderer is always added and no controller listeners are registered,
    /// so the area is never recomputed here, and size changes arrive through OnPetriRadiusChange
    /// instead.
    /// </summary>
    public static FungiTerrain CreateClient(TerrainOptionsMsg options, NetworkClientSession clientSession)
    {
        var go = new GameObject("Boundary");
        var terrain = go.AddComponent<FungiTerrain>();
        terrain.gameObject.transform.SetParent(clientSession.transform);
        if (!terrain.InitBaseAndGenerator(options, clientSession, GameOptions.BuildMap))
            return null;

        terrain.InitClient(options, clientSession);

        return terrain;
    }

    void Awake()
    {
        gameObject.layer = 9;
    }

    protected bool isDestroyed;

    protected bool InitBaseAndGenerator(TerrainOptionsMsg options, Session session, bool buildMap)
    {
        this.options = options;
        this.session = session;

        // Subscribing here makes the terrain destroy itself together with its session; OnDestroy
        // removes this handler again.
        this.session.WillDestroy += onSessionWillDestroy;

        TerrainData = new TerrainData(options, false);
        if (buildMap)
            StartCoroutine(TerrainData.BuildMap(options.MaxRadius, () => { OnMapReady?.Invoke(); }, () => { OnMapFailed?.Invoke(); }, (progress) => { OnMapProgress?.Invoke(progress); }, true));

        return TerrainData != null;
    }

    protected virtual void onSessionWillDestroy(Session session)
    {
        // Skips the destroy call if OnDestroy has already run for this object.
        if (!isDestroyed)
            Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // WillDestroy is raised before any cleanup, so listeners such as the renderer react while
        // TerrainData and the session are still set.
        WillDestroy?.Invoke(this);
        isDestroyed = true;

        OnServerShouldSendResizeMsg = null;

        if (session != null)
        {
            session.WillDestroy -= onSessionWillDestroy;

            // Only InitServer registered the controller listeners, so the client path has nothing
            // to remove.
            if (!isClient)
            {
                session.OnNewControllerListeners -= OnNewController;
                session.ControllerWillBeRemovedListeners -= ControllerWillDestroy;
            }
        }

        if (TerrainRenderer != null)
            Destroy(TerrainRenderer.gameObject);
    }

    public void InitServer(TerrainOptionsMsg options, bool renderer, Session session)
    {
        // controllerCount is still zero here, so this first call sizes the terrain for no
        // controllers; each later OnNewController raises the count and recomputes the size.
        DetermineArea();
        if (renderer)
        {
            TerrainRenderer = gameObject.AddComponent<PetriTerrainRenderer>();
            TerrainRenderer.Init(this);
        }

        session.OnNewControllerListeners += this.OnNewController;
        session.ControllerWillBeRemovedListeners += this.ControllerWillDestroy;
    }

    bool isClient;
    NetworkClientSession clientSession;

    public void InitClient(TerrainOptionsMsg options, NetworkClientSession clientSession)
    {
        isClient = true;
        this.clientSession = clientSession;
        TerrainRenderer = gameObject.AddComponent<PetriTerrainRenderer>();
        TerrainRenderer.Init(this);
    }

    public void OnPetriRadiusChange(PetriRadiusChangeMsg msg)
    {
        // Keeps the current threshold and applies only the radius that arrived in the message.
        TerrainData.AdjustTreshold(TerrainData.Treshold, msg.Radius, true);
    }

    public Backdrop Backdrop { get; protected set; }
    public TerrainRenderer TerrainRenderer { get; protected set; }

    public TerrainData TerrainData { get; private set; }
    #region Controller checks

    public Action OnServerShouldSendResizeMsg;

    /// <summary>
    /// Local mirror of session.Controllers.Count; it is resynchronised with the session on each
    /// join but not on removal.
    /// </summary>
    int controllerCount;
    /// <summary>
    /// While true, controller joins and removals leave the terrain size alone; it is set by the two
    /// override methods and cleared by DisableAreaOverride.
    /// </summary>
    bool areaOverride;

    public void OnNewController(FungiController controller)
    {
        controllerCount++;

        // For example, if a controller joined before InitServer subscribed, the session holds 3
        // while the counter reaches only 2, and the counter snaps to 3.
        if (session.Controllers.Count != controllerCount)
        {
            FungiLogger.LogGlobalWarning("Terrain controller count doesn't match session count, overriding to ");
            controllerCount = session.Controllers.Count;
        }
        if (!areaOverride)
            DetermineArea();
    }
    public void ControllerWillDestroy(FungiController controller)
    {
        controllerCount--;
        if (!areaOverride)
            DetermineArea(controller);
    }

    /// <summary>
    /// Overrides the size of the terrain to a specific radius
    /// </summary>
    /// <param name="target"></param>
    public float OverrideTerrainArea(int target)
    {
        // The override stays in effect until DisableAreaOverride is called.
        areaOverride = true;
        float ret = TerrainData.Approach(target, session.UnitManager, null);
        OnServerShouldSendResizeMsg?.Invoke();
        return ret;
    }

    /// <summary>
    /// Overrides the terrain size until the terrain is larger than the viewport.
    /// </summary>
    public float OverrideTerrainMax()
    {
        areaOverride = true;
        float ret = TerrainData.MaximizeArea();
        OnServerShouldSendResizeMsg?.Invoke();
        return ret;
    }
    /// <summary>
    /// Ends the manual override, so controller checks determine the terrains size again.
    /// </summary>
    public void DisableAreaOverride()
    {
        areaOverride = false;
        DetermineArea();
    }

    /// <summary>
    /// Default automatic update method, determines what size the terrain should be and animates the solution respectively
    /// </summary>
    public void DetermineArea(FungiController lostController = null)
    {
        // Resizes the terrain for the tracked controller count, notifies the network callback and
        // then removes food that the new bounds leave outside.
        TerrainData.ApproachPlayerOptimum(controllerCount, session.UnitManager, lostController);
        OnServerShouldSendResizeMsg?.Invoke();

        CheckFoodBounds();
    }

    //Terrain controlling methods

    public TerrainOptionsMsg OptionsMessage { get => TerrainData.GetOptionsMsg(); }

    public Vector2 UpperLeft => TerrainData.UpperLeft;
    public Vector2 BottomRight => TerrainData.BottomRight;

    #endregion

    #region Gameplay terrain methods

    public bool InBounds(Vector2 worldPos)
    {
        // Uses the data's safe-edge test, so a point can count as out of bounds slightly inside
        // the blob edge.
        return TerrainData.InBoundsSafeEdge(worldPos);
    }

    public Vector2 RandomPositionNotOnAnyBlob(Vector2 around, float dist, List<Node> omit)
    {
        //Constraints
        return TerrainData.ConditionalRandomPosition(around, dist, 100,
            (Vector2 p) =>
            {
                foreach (var n in omit)
                    if (Util.Math.DistanceSquared(n.Position, p) < Util.Math.UintPow(session.Mods.MaxRangeEver + 4f, 2))
                        return false;
                //No nodes/food withing max range
                return !session.UnitManager.Buckets.IsOnAnyBlob(p, 1);
            }
        );
    }

    /// <summary>
    /// Samples across the whole current radius around the origin.
    /// </summary>
    public Vector2 DistancedRandomPosition(int attempts = 6)
    {
        return DistancedRandomPosition(Vector2.zero, TerrainData.CurrentRadius, attempts);
    }

    public Vector2 DistancedRandomPosition(Vector2 around, float range, int attempts = 4)
    {
        return DistancedRandomPosition(around, range, Vector2.zero, 0, attempts);
    }

    public Vector2 DistancedRandomPosition(Vector2 around, float range, Vector2 omit, float omitRadius, int attempts = 4)
    {
        // With omitRadius 0 the omit test always passes, because a squared distance is never below
        // zero.
        var omitRadiusSquared = omitRadius * omitRadius;

        Vector2[] vecs = new Vector2[attempts];
        float[] distances = new float[attempts];

        // Best-of-N search: each attempt draws a point off every blob and outside the omit circle,
        // then records the distance to the nearest unit within 48 units.
        for (int i = 0; i < attempts; i++)
        {
            vecs[i] = TerrainData.ConditionalRandomPosition(around, range, 100,
                (p) =>
                {
                    return !session.UnitManager.Buckets.IsOnAnyBlob(p, -1) && Util.Math.DistanceSquared(p, omit) >= omitRadiusSquared;
                }
            );
            session.UnitManager.Query.ClosestUnit(vecs[i], 48f, out distances[i]);
        }

        // Keeps the sample farthest from any unit; because the comparison is strict, ties keep the
        // earliest sample, and if no distance is above zero the first sample is returned.
        float maxDist = 0;
        int ind = 0;
        for (int i = 0; i < attempts; i++)
        {
            if (distances[i] > maxDist)
            {
                maxDist = distances[i];
                ind = i;
            }
        }
        return vecs[ind];
    }

    /// <summary>
    /// Low density cluster
    /// </summary>
    public bool RandomClusterCenterPosition(List<Node> omit, out Vector2 pos, int maxDensity, int samples = 15)
    {
        // Samples candidate centres, scores each by all the energy within MaxRangeEver, and keeps
        // the emptiest one. It succeeds only when that lowest score is at most maxDensity;
        // otherwise pos is zero and the method returns false.
        Vector2[] vecs = new Vector2[samples];
        int[] densities = new int[samples];

        // One time in five the search spans the current radius, otherwise the radius wanted for
        // the present controller count, in both cases pulled in by 4; for example, a current
        // radius of 100 samples within 96.
        float treshold = UnityEngine.Random.value < 0.2f ? TerrainData.CurrentRadius - 4f : TerrainData.WantsRadius(session.Controllers.Count) - 4f;
        for (int i = 0; i < samples; i++)
        {
            vecs[i] = RandomPositionNotOnAnyBlob(Vector2.zero, treshold, omit);
            densities[i] = session.UnitManager.Query.AllEnergyInRange(vecs[i], session.Mods.MaxRangeEver);
        }

        int minDensity = int.MaxValue;
        int ind = 0;
        for (int i = 0; i < samples; i++)
        {
            if (densities[i] < minDensity)
            {
                minDensity = densities[i];
                ind = i;
            }
        }
        if (densities[ind] <= maxDensity)
        {
            pos = vecs[ind];
            return true;
        }
        pos = Vector2.zero;
        return false;
    }

    /// <summary>
    /// Each candidate is already the best of six distance samples, so it lies away from units;
    /// among these, the one with the most food energy within 20 units wins, and the first is
    /// returned if every candidate scores zero.
    /// </summary>
    public Vector2 RandomLotsOfFoodLittleNodesPosition(int attempts = 4)
    {
        Vector2[] vecs = new Vector2[attempts];
        int[] densities = new int[attempts];
        float searchRadius = 20;
        for (int i = 0; i < attempts; i++)
        {
            vecs[i] = DistancedRandomPosition(6);
            densities[i] = session.UnitManager.Query.FoodEnergyInRange(vecs[i], searchRadius);
        }

        int maxDensity = 0;
        int ind = 0;
        for (int i = 0; i < attempts; i++)
        {
            if (densities[i] > maxDensity)
            {
                maxDensity = densities[i];
                ind = i;
            }
        }
        return vecs[ind];
    }

    /// <summary>
    /// Tells if a line segment is confined within the terrain
    /// </summary>
    public bool ValidateLineSegment(Vector2 a, Vector2 b)
    {
        // Checks the segment at a fixed step of 0.25; the overload below lets the caller choose
        // the step.
        return TerrainData.SampleLine(a, b, 0.25f, out Vector2 _);
    }

    /// <summary>
    /// Tells if a line segment is confined within the terrain
    /// </summary>
    public bool ValidateLineSegment(Vector2 a, Vector2 b, float precision)
    {
        return TerrainData.SampleLine(a, b, precision, out Vector2 _);
    }

    public Vector2 RandomFungiSpawnPosition
    {
        get
        {
            // Every read performs a fresh search and returns a different position. It takes 12
            // candidates within the wanted radius and keeps the one with the least capped node
            // energy nearby. It then refines around that point with a further 6-attempt distance
            // search; for example, MaxRangeEver 20 gives a search radius of 30 and a refine radius
            // of 22.5.
            int attempts = 12;
            //The crumbs are placed loosely around. 
            float searchRadius = session.Mods.MaxRangeEver * 1.5f;

            Vector2[] vecs = new Vector2[attempts];
            int[] densities = new int[attempts];
            for (int i = 0; i < attempts; i++)
            {
                vecs[i] = DistancedRandomPosition(Vector2.zero, TerrainData.WantsRadius(session.Controllers.Count)); ;
                densities[i] = session.UnitManager.Query.CappedNodesEnergyInRange3000(vecs[i], searchRadius);
            }

            int minDensity = int.MaxValue;
            int ind = 0;

            for (int i = 0; i < attempts; i++)
            {
                if (densities[i] < minDensity)
                {
                    ind = i;
                    minDensity = densities[i];
                }
            }

            return DistancedRandomPosition(vecs[ind], searchRadius * 0.75f, 6);
        }
    }

    public void CheckFoodBounds()
    {
        // Out-of-bounds food is gathered first and handled in a second loop, so anything
        // OnOutOfBounds does to AllFood happens after the enumeration has finished.
        var toKillFood = new List<Food>();
        foreach (var f in session.UnitManager.AllFood.Values)
        {
            if (!InBounds(f.Position))
                toKillFood.Add(f);
        }

        for (int i = toKillFood.Count - 1; i >= 0; i--)
            toKillFood[i].OnOutOfBounds();
    }

    #endregion
}
