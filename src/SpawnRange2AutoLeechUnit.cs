/*
 * Draws a spawn-range circle for an auto-leech powerup rather than for the hovered node. Bind
 * stores the powerup and shared game data and shows the circle. Update then redraws it every frame
 * around the powerup's current node. The circle uses the passive material, a range scaled by the
 * powerup's multiplier and a pulsing alpha, and skips terrain cuts. Once the powerup is returning
 * to or sitting in its pool, this unit returns itself to its own pool.
 */
using UnityEngine;

public class SpawnRange2AutoLeechUnit : SpawnRange2Unit {

    private TerrainData terrainData;
    private Mods mods;
    private UnitQuery unitQuery;
    private Powerup powerup;

    protected override float DefaultAlpha => 0.12f;

    protected override Material GetMaterial(bool enemy, bool symmetric) {
        return symmetric ? Materials.SymPassiveSpawnRangeMaterial : Materials.PassiveSpawnRangeMaterial;
    }

    public static SpawnRange2AutoLeechUnit CreateAuto(Transform parentTransform, bool symmetricTerrain) {
        var go = new GameObject("SpawnRange2AutoUnit");
        var sl = go.AddComponent<SpawnRange2AutoLeechUnit>();
        sl.Init(parentTransform, false, symmetricTerrain);
        return sl;
    }

    public void Bind(Powerup powerup, TerrainData terrainData, Mods mods, UnitQuery unitQuery)
    {
        this.powerup = powerup;
        this.terrainData = terrainData;
        this.mods = mods;
        this.unitQuery = unitQuery;
        // If the map is not loaded at bind time, no map texture is set by this call.
        if (terrainData.Map != null)
        {
            SetMap(terrainData);
        }
        Activate();
    }

    protected override void OnWillReturnToPool()
    {
        base.OnWillReturnToPool();
        Deactivate();
    }

    protected override void OnDidReturnToPool()
    {
        base.OnDidReturnToPool();
        powerup = null;
    }

    void Update() {

        if (powerup.IsReturningToPoolOrInPool)
        {
            ReturnToPool();
            return;
        }
        else
        {
            // In either waiting state the circle keeps its last position, size and colour.
            if (powerup.State == Powerup.PowerupState.ClientWaitingForStateChange || powerup.State == Powerup.PowerupState.ClientWaitingForStateChangeAfterNodeDestroy)
            {
                return;
            }
        }

        // Without a node there is no centre or range to draw from, so the frame is skipped with a
        // warning.
        if (powerup.CurrentNode == null) {
            Debug.LogWarning("Powerup currentNode = null");
            return;
        }
        UpdateData(powerup.CurrentNode, terrainData, mods, unitQuery);
    }

    protected override float GetRange(Node currentOrigin) {
        return Powerups.AutoLeechRangeMul(powerup) * currentOrigin.CappedRange;
    }

    protected override Color GetColor(Node currentOrigin) {
        // Alpha is |sin(3t)| times 0.12, pulsing between 0 and 0.12 with a period of pi/3, about
        // 1.05 seconds.
        return new Color(currentOrigin.Fungi.Color.r, currentOrigin.Fungi.Color.g, currentOrigin.Fungi.Color.b, Mathf.Abs(Mathf.Sin(Time.time * 3)) * DefaultAlpha);
    }

    protected override void DoTerrainCuts(Node currentOrigin, TerrainData terrainData, Mods mods) {
        return;
    }
}
