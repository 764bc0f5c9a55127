/*
 * Shows spawn-range circles while the local player hovers over or spawns from one of their nodes.
 * It draws one circle for that node, an optional long-range circle, and pooled circles for other
 * fungi's nodes whose ranges overlap it. Init wires the controller events, the two pools and the
 * map texture. Hover and spawn events set or clear currentOrigin, and Update redraws everything
 * from it each frame. Enemy circles are grouped by owning fungi, and each group gets one
 * SpawnRange2Cam, up to MaxCameras. Groups beyond that are sent to the overflow layer. The object
 * is destroyed when its controller is.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnRange2 : MonoBehaviour
{

    /// <summary>
    /// Set in Init and cleared in OnDestroy; BindAutoLeecher does nothing while it is null.
    /// </summary>
    public static SpawnRange2 Instance { get; private set; }

    /// <summary>
    /// Caps how many enemy circles are drawn per frame; also the initial size of both pools.
    /// </summary>
    public const int PoolSize = 20;

    public const int StartLayerIndex = 10;

    public const int MaxCameras = 20;

    /// <summary>
    /// Enemy circles in use, index-aligned with the sorted node list in UpdateEnemies; entries past
    /// the current count go back to the pool.
    /// </summary>
    private List<SpawnRange2Unit> usedEnemies = new List<SpawnRange2Unit>();

    private List<SpawnRange2Cam> cams = new List<SpawnRange2Cam>(MaxCameras);

    public int CameraCount = 0;

    /// <summary>
    /// Fungi key to camera index, rebuilt every frame so each fungi's circles share one camera.
    /// </summary>
    private Dictionary<int, int> cameraMap = new Dictionary<int, int>();

    private FungiLocalInputController controller;

    private Session session;


    private SpawnRange2LongUnit longRange;

    private Pool.UnitPool<SpawnRange2Unit> enemyPool;

    private Pool.UnitPool<SpawnRange2AutoLeechUnit> autoLeechPool;

    private SpawnRange2Unit owner;

    /// <summary>
    /// Node whose ranges are shown; null means nothing is drawn and Update returns early.
    /// </summary>
    private Node currentOrigin;

    private bool hoveringOnUpgradeButton;

    private bool isDestroyed;

    public static void BindAutoLeecher(Powerup powerup) {
        if (Instance == null) return;
        Instance._bindAutoLeecher(powerup);
    }

    private void _bindAutoLeecher(Powerup powerup) {
        // The bound unit then updates itself each frame and returns itself to its pool once the
        // powerup does, so nothing here tracks it.
        var unit = Instance.autoLeechPool.Get(powerup.Key);
        unit.Bind(powerup, session.Terrain.TerrainData, session.Mods, session.UnitManager.Query);
    }

    public static SpawnRange2 Create(FungiLocalInputController controller, Session session) {
        var go = new GameObject("SpawnRange2");
        var sl = go.AddComponent<SpawnRange2>();
        sl.Init(controller, session);
        return sl;
    }

    private void BindEvents(FungiLocalInputController controller) {
        this.controller = controller;
        controller.WillDestroy += onControllerWillDestroy;
        controller.OnOwnedNodeHoverStart_e += onNodeHoverStart;
        controller.OnOwnedNodeHoverEnd_e += onNodeHoverEnd;
        controller.OnRangeUpgradeButtonHoverStart += onRangeUpgradeButtonHoverStart;
        controller.OnRangeUpgradeButtonHoverEnd += onRangeUpgradeButtonHoverEnd;
        controller.OnBursted += onBursted;
        controller.OnUpgraded += onUpgraded;
        controller.OnSpawnEnd += onSpawnEnd;
        controller.OnSpawnStart += onSpawnStart;
    }

    protected void Init(FungiLocalInputController controller, Session session) {

        Instance = this;
        this.session = session;
        // With no controller, no hover or spawn events arrive, currentOrigin stays null and
        // nothing is drawn.
        if (controller != null)
        {
            BindEvents(controller);
        } 

        enemyPool = Pool.UnitPool<SpawnRange2Unit>.LoadNew((t)=>SpawnRange2Unit.Create(t, true, session.Terrain.TerrainData.Symmetric), PoolSize);
        enemyPool.AutoExpandValue = 5;

        autoLeechPool = Pool.UnitPool<SpawnRange2AutoLeechUnit>.LoadNew((t)=>SpawnRange2AutoLeechUnit.CreateAuto(t, session.Terrain.TerrainData.Symmetric), PoolSize);
        autoLeechPool.AutoExpandValue = 5;

        owner = SpawnRange2Unit.Create(transform, false, session.Terrain.TerrainData.Symmetric);
        longRange = SpawnRange2LongUnit.CreateLong(transform, false, session.Terrain.TerrainData.Symmetric);

        // The map can load later, so the handler is both subscribed and, if a map already exists,
        // run now.
        session.Terrain.OnMapReady += SetMapOnAll;
        if (session.Terrain.TerrainData.Map != null)
        {
            SetMapOnAll();
        }

        // Camera 0 always exists; further cameras are added on demand in UpdateEnemies.
        cams.Add(SpawnRange2Cam.Create(this, 0));
    }

    public void ReInitAllCamRenderTextures() {
        for (int i = 0; i < cams.Count; ++i) {
            cams[i].InitRenderTexture();
        }
    }

    public void ReInitAllBorders() {
        owner.SetBorder(GameOptions.SpawnRangeBorder);
    }

    void OnDestroy() {
        isDestroyed = true;
        Instance = null;
        onDestroy();
    }

    void onControllerWillDestroy(FungiController controller) {
        this.controller = null;
        // Skips Destroy when this object is already being destroyed and only the controller link
        // needs dropping.
        if (!isDestroyed) {
            Destroy(gameObject);
        }
    }

    void onDestroy() {
        if (controller != null) {
            controller.WillDestroy -= onControllerWillDestroy;
            controller.OnOwnedNodeHoverStart_e -= onNodeHoverStart;
            controller.OnOwnedNodeHoverEnd_e -= onNodeHoverEnd;
            controller.OnRangeUpgradeButtonHoverStart -= onRangeUpgradeButtonHoverStart;
            controller.OnRangeUpgradeButtonHoverEnd -= onRangeUpgradeButtonHoverEnd;
            controller.OnBursted -= onBursted;
            controller.OnUpgraded -= onUpgraded;
            controller.OnSpawnStart -= onSpawnStart;
            controller.OnSpawnEnd -= onSpawnEnd;

        }

        if (session != null && session.Terrain != null) {
            session.Terrain.OnMapReady -= SetMapOnAll;

        }

        Destroy(owner.gameObject);
        foreach (var cam in cams) {
            Destroy(cam.gameObject);
        }
    }

    void SetMapOnAll() {
        // Auto-leech units are not covered here; they take the map themselves when bound.
        foreach (var e in enemyPool.EnumerateAll) {
            e.SetMap(session.Terrain.TerrainData);
        }

        owner.SetMap(session.Terrain.TerrainData);
        longRange.SetMap(session.Terrain.TerrainData);
    }

    public void onNodeHoverStart(Node node) {
        // While the shown node is spawning, hover changes are ignored, so the range stays on it
        // until onSpawnEnd.
        if (currentOrigin != null && currentOrigin.IsSpawning) { // Do not change if it is showing currently
            return;
        }

        if (!node.CanSpawn) {
            return; // do not allow spawning
        }

        hoveringOnUpgradeButton = false;

        currentOrigin = node;
        owner.Activate();

        foreach(var cam in cams) {
            cam.Activate();
        }
        // Activate set the owner's snap flag, so this immediate update draws the new origin at
        // full size now instead of next frame.
        Update();
    }

    public void onNodeHoverEnd(Node node) {
        if (currentOrigin != null && currentOrigin.IsSpawning) { // Do not change if it is showing currently
            return;
        }

        currentOrigin = null;

        owner.Deactivate();
        longRange.Deactivate();
        // ReturnAll sends back every enemy circle, so usedEnemies is cleared too rather than keep
        // units already returned.
        enemyPool.ReturnAll();
        usedEnemies.Clear();

        foreach (var cam in cams) {
            cam.Deactivate();
        }
    }

    void onSpawnEnd(InputSpawnHandle spawnHandle) {
        // Unlike hover end, this clears the display even though the origin was spawning.
        currentOrigin = null;

        owner.Deactivate();
        longRange.Deactivate();
        enemyPool.ReturnAll();
        usedEnemies.Clear();

        foreach (var cam in cams) {
            cam.Deactivate();
        }

    }

    void onSpawnStart(InputSpawnHandle spawnHandle) {
        // The long-range circle appears only for a spawn using a Long powerup; its own UpdateData
        // hides it once the node stops holding one.
        if (spawnHandle.UsesPowerup && spawnHandle.PotentialPowerup.PowerupType == Powerups.PowerupTypes.Long) {
            longRange.Activate();
        }
    }

    void onRangeUpgradeButtonHoverStart(Node node) {
        hoveringOnUpgradeButton = true;
    }

    void onRangeUpgradeButtonHoverEnd(Node node) {
        hoveringOnUpgradeButton = false;
    }

    void onBursted(bool viaButton) {
        owner.Flash();
    }

    void onUpgraded() {
        owner.DidUpgrade();
        owner.Flash();
    }

    void Update() {
        if (currentOrigin == null || currentOrigin.Fungi == null) {
            return;
        }

        var terrainData = session.Terrain.TerrainData;
        var mods = session.Mods;
        // The upgrade preview is requested only when not spawning, so hovering the upgrade button
        // mid-spawn changes nothing.
        owner.UpdateData(currentOrigin, terrainData, mods, session.UnitManager.Query, currentOrigin.IsSpawning, !currentOrigin.IsSpawning && hoveringOnUpgradeButton);

        if (longRange.IsActivated) {
            longRange.UpdateData(currentOrigin, terrainData, mods, session.UnitManager.Query, currentOrigin.IsSpawning, !currentOrigin.IsSpawning && hoveringOnUpgradeButton);
        }

        UpdateEnemies(terrainData, mods);
        UpdateAutoLeechers(terrainData, mods);
    }

    void UpdateAutoLeechers(TerrainData terrainData, Mods mods)
    {
    }

    void UpdateEnemies(TerrainData terrainData, Mods mods) {
        // Gathers nodes within twice the largest range, then keeps other fungi's nodes whose
        // circles overlap the origin's: origin range 3 and enemy range 4 overlap when squared
        // distance is below 49.
        var nearbyNodes = session.UnitManager.Query.NonAnchorNodesInRange(currentOrigin.Position, 2f * session.Mods.MaxRangeEver,
            (node) => {
                return node.Fungi.Key != currentOrigin.Fungi.Key &&
                Util.Math.DistanceSquared(node.Position, currentOrigin.Position) < Util.Math.UintPow(currentOrigin.CappedRange + node.CappedRange, 2);
                });
        Vector2 originPos = currentOrigin.Position;
        // Scores by squared distance plus squared range, so near, small-ranged nodes survive the
        // PoolSize cut: distance 3 with range 2 scores 13, ahead of distance 2 with range 4 at 20.
        nearbyNodes.Sort((a, b) => {
            float ar = Mathf.Pow(a.CappedRange, 2);
            float br = Mathf.Pow(b.CappedRange, 2);
            float da = Util.Math.DistanceSquared(originPos, a.Position) + ar;
            float db = Util.Math.DistanceSquared(originPos, b.Position) + br;

            if (da > db) return 1;
            if (da < db) return -1;
            return 0;
        });

        int howMany = Mathf.Min(PoolSize, nearbyNodes.Count);

        int camCounter = 0;
        cameraMap.Clear();

        // Slots are reused and rebound to whatever node now sits at that index; new slots are
        // drawn from the pool only when the list is too short.
        for (int i = 0; i < howMany; ++i) {
            if (i >= usedEnemies.Count) {
                usedEnemies.Add(enemyPool.Get(i));
            }

            usedEnemies[i].Activate();
            usedEnemies[i].UpdateData(nearbyNodes[i], terrainData, mods, session.UnitManager.Query);

            int fungiKey = nearbyNodes[i].Fungi.Key;
            // A fungi seen for the first time this frame takes the next camera index. When every
            // existing camera is taken, a new one is created whose index equals camCounter. Beyond
            // MaxCameras the circle goes to the overflow layer instead.
            if (!cameraMap.ContainsKey(fungiKey)) {
                if (camCounter < cams.Count) {
                    cameraMap[fungiKey] = camCounter;
                    ++camCounter;
                    cams[cameraMap[fungiKey]].Assign(usedEnemies[i]);
                } else {
                    if (cams.Count < MaxCameras) {
                        cams.Add(SpawnRange2Cam.Create(this, cams.Count));
                        cameraMap[fungiKey] = camCounter;
                        ++camCounter;
                        cams[cameraMap[fungiKey]].Assign(usedEnemies[i]);
                    } else {
                        usedEnemies[i].GotoOverflowLayer();
                    }
                }
            } else {
                cams[cameraMap[fungiKey]].Assign(usedEnemies[i]);
            }
        }

        // Walks backwards so RemoveAt does not shift indices still to visit; surplus units from
        // earlier frames return to the pool.
        for (int i = usedEnemies.Count - 1; i >= howMany; --i) {
            usedEnemies[i].ReturnToPool();
            usedEnemies.RemoveAt(i);
        }


    }


}
