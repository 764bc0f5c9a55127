/*
 * A pooled sprite circle that shows one node's spawn range, tinted with its fungi's colour and
 * scaled to twice the range. Init attaches the circle sprite and material and starts it hidden.
 * Callers then Activate it, call UpdateData each frame and Deactivate it. UpdateData eases the
 * scale toward its target and recomputes terrain cuts only when the origin, axon count or range
 * changes. Subclasses override the virtual members to change depth, alpha, material, range, colour
 * and cuts.
 */
using System.Collections;
using UnityEngine;

public class SpawnRange2Unit : Pool.PoolEntity {
    protected bool isEnemy;
    protected virtual float Z { get { return 9; } }

    /// <summary>
    /// Own circles are faint at 0.18, while enemy circles are fully opaque.
    /// </summary>
    protected virtual float DefaultAlpha {
        get {
            if (!isEnemy) {
                return 0.18f;
            } else {
                return 1f;
            }
        }
    }

    public SpriteRenderer spriteRenderer;
    /// <summary>
    /// Set by Activate and cleared by the next UpdateData, so that update snaps to size instead of
    /// growing from a stale scale.
    /// </summary>
    private bool wasActivated;
    private Node prevOrigin;
    private int prevAxonCount;
    private float prevRange;
    private float smoothScale;
    protected bool doFlash;
    private float lastUpgradeTime;
    private Coroutine flashRoutine;

    protected virtual Material GetMaterial(bool enemy, bool symmetric) {
        if (!enemy) {
            return symmetric ? Materials.SymSpawnRangeMaterial : Materials.SpawnRangeMaterial;
        } else {
            return symmetric ? Materials.SymEnemySpawnRangeMaterial : Materials.EnemySpawnRangeMaterial;
        }
    }

    public static SpawnRange2Unit Create(Transform parentTransform, bool enemy, bool symmetricTerrain) {
        var go = new GameObject("SpawnRange2Unit");
        var sl = go.AddComponent<SpawnRange2Unit>();
        sl.Init(parentTransform, enemy, symmetricTerrain);
        return sl;
    }

    protected void Init(Transform parentTransform, bool enemy, bool symmetric) {
        transform.SetParent(parentTransform);

        spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
        spriteRenderer.sprite = CoreSprite.HighResCircleSprite;

        spriteRenderer.material = GetMaterial(enemy, symmetric);

        isEnemy = enemy;
        // Only own circles get the configured border thickness.
        if (!enemy) {
            SetBorder(GameOptions.SpawnRangeBorder);
        }

        Deactivate();
    }

    public void SetMap(TerrainData dataWithMap) {
        spriteRenderer.material.SetTexture("map", dataWithMap.Map);
        spriteRenderer.material.SetVector("mapMaxRadius", new Vector2(dataWithMap.MaxRadius, dataWithMap.MaxRadius));
    }

    public void SetBorder(int b) {
        spriteRenderer.material.SetFloat("_Thickness", b);
    }

    protected override void OnWillReturnToPool() {
        base.OnWillReturnToPool();
        Deactivate();
    }

    public void Activate() {
        spriteRenderer.enabled = true;
        wasActivated = true;
        IsActivated = true;
    }

    public bool IsActivated { get; protected set; }

    public void Deactivate() {
        spriteRenderer.enabled = false;
        IsActivated = false;

    }

    protected virtual float GetRange(Node currentOrigin) {
        return currentOrigin.CappedRange;
    }

    protected virtual Color GetColor(Node currentOrigin) {
        return new Color(currentOrigin.Fungi.Color.r, currentOrigin.Fungi.Color.g, currentOrigin.Fungi.Color.b, doFlash ? 0.4f : DefaultAlpha);
    }

    protected virtual void DoTerrainCuts(Node currentOrigin, TerrainData terrainData, Mods mods) {
        bool shouldCut = terrainData.ShouldCut(currentOrigin.Position, Mathf.FloorToInt(mods.AxonLength(currentOrigin.RangeLevel)));
        spriteRenderer.material.SetVector("center", currentOrigin.Position);
        spriteRenderer.material.SetFloat("cutSteps", shouldCut ? GameOptions.SpawnRangeCutPrecision : 0);
    }


    public virtual void UpdateData(Node currentOrigin, TerrainData terrainData, Mods mods, UnitQuery unitQuery, bool isSpawning = false, bool upgradeRange = false) {
        // If upgradeRange: it means that range upgrade button was hovered over till now

        float targetScale;

        float time = Time.time;
        float range = GetRange(currentOrigin);

        // For half a second after an upgrade, the scale is always eased, so the circle grows
        // smoothly to the new range.
        bool shouldSkipAnimation = Time.time - lastUpgradeTime < 0.5f;

        // While the upgrade button is hovered, the target alternates each quarter second between
        // the next level's distance and the current range: at t=0.3 (0.3 mod 0.5 > 0.25) it shows
        // the preview, at t=0.1 the current range.
        if (Time.time - lastUpgradeTime > 0.5f && upgradeRange && (time % 0.5f > 0.25)) {
            targetScale = 2 * mods.EnergyToDistance(999999, currentOrigin.RangeLevel + 1);
        } else {
            targetScale = 2 * range;
        }

        // Leeched or leeching nodes show no range; a target of 0 shrinks the circle away.
        if (currentOrigin.IsLeeched || currentOrigin.IsLeeching) {
            targetScale = 0f;
        }

        // The scale snaps while previewing, so the blink toggles sharply, and right after
        // activation. Otherwise it eases, shrinking twice as fast as it grows (rate 20 vs 10 times
        // deltaTime).
        if (!shouldSkipAnimation && (upgradeRange || wasActivated)) {
            this.smoothScale = targetScale;
        } else {
            if (targetScale > this.smoothScale) {
                this.smoothScale = Mathf.Lerp(this.smoothScale, targetScale, Time.deltaTime * 10 );
            } else {
                this.smoothScale = Mathf.Lerp(this.smoothScale, targetScale, Time.deltaTime * 20);
            }
        }

        wasActivated = false;
        transform.position = new Vector3(currentOrigin.Position.x, currentOrigin.Position.y, Z);
        transform.localScale = new Vector3(smoothScale, smoothScale, 1);
        spriteRenderer.material.color = GetColor(currentOrigin);

        // Cuts are recomputed only when origin, axon count or range has changed since the last
        // recomputation.
        if (currentOrigin != prevOrigin || currentOrigin.Axons.Count != prevAxonCount || range != prevRange) {
            prevOrigin = currentOrigin;
            prevRange = range;
            prevAxonCount = currentOrigin.Axons.Count;
            DoTerrainCuts(currentOrigin, terrainData, mods);
        }
    }

    public void GotoOverflowLayer() {
        gameObject.layer = 0;
    }

    public void Flash() {
        // A flash already running is stopped first, so its end cannot cut the new one short.
        if (flashRoutine != null) {
            StopCoroutine(flashRoutine);
            doFlash = false;
        }
        flashRoutine = StartCoroutine(_Flash());
    }

    public void DidUpgrade() {
        lastUpgradeTime = Time.time;
    }

    /// <summary>
    /// For 0.1 seconds GetColor uses alpha 0.4 instead of the default.
    /// </summary>
    IEnumerator _Flash() {
        doFlash = true;
        yield return new WaitForSeconds(0.1f);
        doFlash = false;
        flashRoutine = null;
    }
}
