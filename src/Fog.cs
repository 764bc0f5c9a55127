/*
 * Two fog variants for the game's fog system. NoFog disables fog: it builds no mesh, applies no
 * material, does nothing per frame and reports every shape as visible, doing nothing beyond
 * hooking the controller's WillDestroy event. TempFog is a lazily created singleton that redraws
 * to the screen every frame and reports no shape as visible. Its Visible setter shows or hides its
 * GameObject.
 */
using UnityEngine;
using SuperGrid2D;

public class NoFog : Fog {
    protected override bool setTerrain(FungiTerrain terr) { terrain = terr; return true; }
    protected override void Init() {
        // The handler added here is removed in OnDestroy; both steps skip a null controller.
        if (this.fungiController != null) this.fungiController.WillDestroy += ControllerWillDestroy;
    }
    public override void applyMaterial(bool upd = true) { }
    protected override void createMesh() { }
    protected override int _updateFogNodeBlitShader(ref Vector4[] target) => 0;
    protected override void Update() { }
    public override bool IsVisible(IConvex2D shape) => true;
    public override float SeeAllTarget => 1;
    public override void UpdateToScreen() { }
    public override void BlurTarget(float e) { }
    protected override void OnDestroy() {
        if (this.fungiController != null) this.fungiController.WillDestroy -= ControllerWillDestroy;
    }
}

public class TempFog : Fog {
    private static TempFog _instance;
    private static bool _staticInstanceDestroyed;
    public static TempFog Instance
    {
        get
        {
            // Once OnDestroy has set the flag, the getter stops creating a new fog and returns
            // null instead.
            if (_instance == null && !_staticInstanceDestroyed)
            {
                _instance = CreateTempFog();
            }
            return _instance;
        }
    }

    private bool _visible = true;
    public virtual bool Visible {
        get => _visible;
        set {
            if (_staticInstanceDestroyed) return;
            _visible = value;
            gameObject.SetActive(value);
            // Showing the fog resets the shader flags, starts from the last fog colour and fades
            // towards white in a coroutine.
            if (value) {
                blitMaterial.SetFloat("seeNothing", 1);
                blitMaterial.SetFloat("seeAll", 0);
                meshRenderer.material.SetColor("_Color", LastChangedFogColor);
                StartCoroutine(LerpFogColor(Color.white));
            }
        }
    }

    public override void applyMaterial(bool upd = true) { base.applyMaterial(upd); }
    protected override void Init() {
        // Without a main camera, Init builds nothing and leaves the destroyed flag unchanged.
        if (Camera.main == null) return;
        createMesh();
        applyMaterial();
        _staticInstanceDestroyed = false;
    }
    public override float SeeAllTarget => 0;
    protected override void OnDestroy()
    {
        _staticInstanceDestroyed = true;
    }
    protected override void Update() { UpdateToScreen(); }
    protected override int _updateFogNodeBlitShader(ref Vector4[] target) => 0;
    public override bool IsVisible(IConvex2D shape) => false;
    public override void BlurTarget(float e) { }
}
