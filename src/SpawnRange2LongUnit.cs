/*
 * Draws the extra range a node gets from a Long powerup. It sits at depth 9.1 instead of 9, uses
 * the passive material with danger set to 0, and takes its radius from the node's LongRange.
 * UpdateData hides it as soon as the node no longer holds a Long powerup.
 */
using UnityEngine;

public class SpawnRange2LongUnit : SpawnRange2Unit {
    protected override float DefaultAlpha => 0.09f;

    protected override float Z => 9.1f;

    protected override Material GetMaterial(bool enemy, bool symmetric) {
        var mat = symmetric
            ? Materials.SymPassiveSpawnRangeMaterial
            : Materials.PassiveSpawnRangeMaterial;
        mat.SetFloat("danger", 0f);
        return mat;
    }

    public static SpawnRange2LongUnit CreateLong(Transform parentTransform, bool enemy, bool symmetricTerrain) {
        var go = new GameObject("SpawnRange2LongUnit");
        var sl = go.AddComponent<SpawnRange2LongUnit>();
        sl.Init(parentTransform, enemy, symmetricTerrain);
        return sl;
    }


    protected override float GetRange(Node currentOrigin) {
        return currentOrigin.LongRange;
    }

    protected override void DoTerrainCuts(Node currentOrigin, TerrainData terrainData, Mods mods) {
        // Cuts use the long range floored to an int, so 7.8 becomes 7; the base uses the axon
        // length for the node's range level.
        bool shouldCut = terrainData.ShouldCut(currentOrigin.Position, Mathf.FloorToInt(GetRange(currentOrigin)));
        spriteRenderer.material.SetVector("center", currentOrigin.Position);
        spriteRenderer.material.SetFloat("cutSteps", shouldCut ? GameOptions.SpawnRangeCutPrecision : 0);
    }

    public override void UpdateData(Node currentOrigin, TerrainData terrainData, Mods mods, UnitQuery unitQuery, bool isSpawning = false, bool upgradeRange = false) {
        // Once deactivated here, SpawnRange2 stops calling this, because it updates the long unit
        // only while IsActivated.
        if (currentOrigin.HoldingPowerupType != Powerups.PowerupTypes.Long) {
            Deactivate();
            return;
        }
        base.UpdateData(currentOrigin, terrainData, mods, unitQuery, isSpawning, upgradeRange);

    }


}
