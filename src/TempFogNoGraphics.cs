/*
 * A TempFog variant that does no fog work: Init deactivates the GameObject, visibility reads false
 * and ignores writes, and mesh, material, blur and screen calls do nothing.
 */
using SuperGrid2D;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Experimental.Rendering;

public class TempFogNoGraphics : TempFog
{
    protected override void Init()
    {
        // Unity does not run per-frame callbacks on an inactive object.
        gameObject.SetActive(false);
    }

    public override bool Visible
    {
        get
        {
            return false;
        }
        // The value is dropped, so Visible stays false.
        set { }
    }

    protected override void Update() { }

    protected override void createMesh() { }

    public override void applyMaterial(bool upd = true) { }

    public override void BlurTarget(float e) { }

    /// <summary>
    /// Leaves target unchanged and reports zero.
    /// </summary>
    protected override int _updateFogNodeBlitShader(ref Vector4[] target) { return 0; }

    public override void UpdateToScreen() { }

    public override bool IsVisible(IConvex2D shape) { return false; }

    public override float SeeAllTarget
    {
        get
        {
            return 0;
        }
    }

}
