using System.Collections;
using System.Collections.Generic;
using SuperGrid2D;
using UnityEngine;

/// <summary>
/// The fog of war of the local player: own nodes reveal circles of their fog range. Each frame the
/// units near the screen get UpdateVisibility, and bound discoverers hear of a unit the first time
/// it is seen. The drawing (a screen quad blitted with the fog materials) is done in Update.
/// </summary>
public abstract class Fog : MonoBehaviour {
    public const int MaxFogNodes = 72;
    public const float Z = -5f;

    private static Fog _staticNoFog;
    private static Fog _instance;

    /// <summary>
    /// The shared fog of controllers that see everything (remote and fake controllers).
    /// </summary>
    public static Fog StaticNoFog {
        get {
            if (_staticNoFog == null) {
                _staticNoFog = create<NoFog>("StaticNoFog", null, null);
                DontDestroyOnLoad(_staticNoFog.gameObject);
            }
            return _staticNoFog;
        }
    }

    /// <summary>
    /// The local player's fog while it exists, otherwise the shared NoFog.
    /// </summary>
    public static Fog InstanceOrStaticNoFog => _instance != null ? _instance : StaticNoFog;

    public static Fog CreateAndAttatch(FungiTerrain terrain, FungiLocalInputController controller, Session session) {
        var fog = create<PlayerFog>("Fog", controller, session);
        fog.setTerrain(terrain);
        return fog;
    }

    public static Fog CreateNoFog(FungiLocalInputController controller) {
        return create<NoFog>("NoFog", controller, controller.session);
    }

    protected static TempFog CreateTempFog() {
        var go = new GameObject("TempFog");
        DontDestroyOnLoad(go);
        // Without a camera nothing can be drawn, so the cover is the one without graphics.
        TempFog fog = Camera.main == null ? go.AddComponent<TempFogNoGraphics>() : go.AddComponent<TempFog>();
        fog.Init();
        return fog;
    }

    private static T create<T>(string name, FungiLocalInputController controller, Session session) where T : Fog {
        var fog = new GameObject(name).AddComponent<T>();
        fog.fungiController = controller;
        fog.session = session;
        fog.Init();
        // A unit that is gone is forgotten, so the discovered units don't pile up.
        if (session != null) session.UnitManager.OnUnitWillDestroy += unit => { if (fog != null) fog.discovered.Remove(unit.Key); };
        if (controller != null) {
            _instance = fog;
            // The player's own fog takes over from the cover shown while the session loaded.
            var cover = TempFog.Instance;
            if (cover != null) cover.Visible = false;
        }
        return fog;
    }

    protected FungiLocalInputController fungiController;
    protected Session session;
    protected FungiTerrain terrain;
    protected Material blitMaterial;
    protected MeshRenderer meshRenderer;
    protected RenderTexture fogTexture;
    protected Color LastChangedFogColor;

    private readonly List<IDiscoverer> discoverers = new List<IDiscoverer>();
    private readonly Dictionary<int, BaseUnit> discovered = new Dictionary<int, BaseUnit>();
    private Vector4[] fogNodes = new Vector4[MaxFogNodes];
    private float seeAll, blur, blurTarget;

    /// <summary>
    /// Sees everything when set (console command "nofog").
    /// </summary>
    public bool NoFogHack { get; set; }

    /// <summary>
    /// How many nodes near the screen were visible in the last pass.
    /// </summary>
    public int RenderedNodes { get; private set; }

    public virtual float SeeAllTarget => NoFogHack ? 1 : 0;

    public virtual void BlurTarget(float e) {
        blurTarget = e;
    }

    /// <summary>
    /// The discoverer hears at once of the units already seen, then of each new one.
    /// </summary>
    public void BindDiscoverer(IDiscoverer discoverer) {
        discoverers.Add(discoverer);
        foreach (var pair in discovered) {
            if (!pair.Value.IsReturningToPoolOrInPool && pair.Value.Key == pair.Key) discoverer.OnDiscover(pair.Value);
        }
    }

    protected virtual bool setTerrain(FungiTerrain terr) {
        terrain = terr;
        return terr != null;
    }

    protected virtual void Init() {
        createMesh();
        applyMaterial();
        if (fungiController != null) fungiController.WillDestroy += ControllerWillDestroy;
    }

    protected void ControllerWillDestroy(FungiController controller) {
        Destroy(gameObject);
    }

    protected virtual void OnDestroy() {
        if (fungiController != null) fungiController.WillDestroy -= ControllerWillDestroy;
        Destroy(fogTexture);
    }

    public virtual bool IsVisible(IConvex2D shape) {
        if (NoFogHack) return true;
        if (fungiController == null || fungiController.Fungi == null) return false;
        foreach (var node in fungiController.Fungi.Nodes) {
            float r = fogRadius(node);
            if (shape.DistanceSquared(node.Position) <= r * r) return true;
        }
        return false;
    }

    private static float fogRadius(Node node) {
        return node.SharedRenderer != null ? node.SharedRenderer.SmoothFogRadius : node.FogRange;
    }

    /// <summary>
    /// Runs for every fog (NoFog too, which draws nothing): visibility of the units near the
    /// screen, the count of visible nodes and the first-seen discovery.
    /// </summary>
    private void LateUpdate() {
        if (session == null || session.UnitManager == null || ViewportController.Instance == null) return;
        int rendered = 0;
        foreach (var unit in session.UnitManager.Query.BaseUnitsInDoubleViewport(u => !u.IsReturningToPoolOrInPool && u.SharedRenderer != null)) {
            if (!unit.SharedRenderer.UpdateVisibility(this)) continue;
            if (unit.UnitType == BaseUnit.UnitTypes.Node) rendered++;
            if (discovered.ContainsKey(unit.Key)) continue;
            discovered[unit.Key] = unit;
            foreach (var discoverer in discoverers) discoverer.OnDiscover(unit);
        }
        RenderedNodes = rendered;
    }

    protected virtual void Update() {
        UpdateToScreen();
    }

    protected virtual void createMesh() {
        Util.MeshCreator.QuadScaled(gameObject, 1, 1, 0);
        meshRenderer = gameObject.AddComponent<MeshRenderer>();
    }

    public virtual void applyMaterial(bool upd = true) {
        if (meshRenderer == null) return;
        int w = Mathf.FloorToInt((float)Screen.width / GameOptions.FogDownSampling);
        int h = Mathf.FloorToInt((float)Screen.height / GameOptions.FogDownSampling);
        // The texture and material copy of an earlier apply are destroyed before new ones are made.
        Destroy(fogTexture);
        Destroy(meshRenderer.material);
        fogTexture = new RenderTexture(Mathf.Max(1, w), Mathf.Max(1, h), 0);
        meshRenderer.material = Materials.FogTextureMaterial;
        meshRenderer.material.mainTexture = fogTexture;
        blitMaterial = Materials.FogBlitMaterial_72;
        if (upd) UpdateToScreen();
    }

    /// <summary>
    /// Own nodes whose fog circle reaches the screen, as (x, y, radius, 0); returns their count.
    /// </summary>
    protected virtual int _updateFogNodeBlitShader(ref Vector4[] target) {
        int count = 0;
        if (fungiController == null || fungiController.Fungi == null) return 0;
        foreach (var node in fungiController.Fungi.Nodes) {
            if (count >= target.Length) break;
            float r = fogRadius(node);
            if (!ViewportController.Instance.CircleOnScreen(node.Position, r)) continue;
            target[count++] = new Vector4(node.Position.x, node.Position.y, r, 0);
        }
        return count;
    }

    /// <summary>
    /// Covers the screen with the fog quad and blits the fog of the current view.
    /// </summary>
    public virtual void UpdateToScreen() {
        var view = ViewportController.Instance;
        if (view == null || meshRenderer == null || blitMaterial == null) return;
        transform.position = new Vector3(view.Position.x, view.Position.y, Z);
        transform.localScale = new Vector3(view.Size.x, view.Size.y, 1);
        int count = _updateFogNodeBlitShader(ref fogNodes);
        float k = Mathf.Min(1, 10 * Time.deltaTime);
        seeAll = Mathf.Lerp(seeAll, SeeAllTarget, k);
        blur = Mathf.Lerp(blur, blurTarget, k);
        blurTarget = Mathf.Lerp(blurTarget, 0, k);
        blitMaterial.SetInt("count", count);
        blitMaterial.SetVectorArray("nodes", fogNodes);
        blitMaterial.SetVector("upperLeft", view.UpperLeft);
        blitMaterial.SetVector("bottomRight", view.BottomRight);
        blitMaterial.SetFloat("seeAll", seeAll);
        blitMaterial.SetFloat("blur", blur);
        Graphics.Blit(null, fogTexture, blitMaterial);
    }

    /// <summary>
    /// Fades the fog colour from LastChangedFogColor to the target over one second.
    /// </summary>
    protected IEnumerator LerpFogColor(Color target) {
        Color start = LastChangedFogColor;
        for (float t = 0; t < 1; ) {
            t += Time.deltaTime;
            LastChangedFogColor = Color.Lerp(start, target, t);
            meshRenderer.material.SetColor("_Color", LastChangedFogColor);
            yield return null;
        }
    }
}

/// <summary>
/// The fog the local player gets when the session has fog on.
/// </summary>
public class PlayerFog : Fog { }
