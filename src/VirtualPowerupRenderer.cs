/*
 * Renders a blinking preview of the powerup a pending spawn would use, tinted with the origin
 * fungi's colour and drawn in the UI queue. Each Update shows it at full scale at the handle's
 * target position while the handle uses a powerup, and hides it by scaling to zero otherwise.
 */
using UnityEngine;

public class VirtualPowerupRenderer : PowerupRenderer {
    public VirtualPowerup VirtualPowerup;
    
    public override void OnStartAfterInit() {
        base.OnStartAfterInit();
        coreRenderer.PowerupType = VirtualPowerup.PowerupType;
        Tint = VirtualPowerup.spawnHandle.Origin.Fungi.Color;
        coreRenderer.UIQueue = true;
        StartBlinking(0.15f, 0f);
        // Running Update once here places or hides the preview before the first frame.
        Update();
    }

    public override float DestroyTime {
        get {
            return 0;
        }
    }

    protected override void Update() {
        if (VirtualPowerup.spawnHandle.UsesPowerup) {
            Vector3 newPos = VirtualPowerup.spawnHandle.TargetPosition;
            // Keeps the renderer's own depth, so only x and y follow the target.
            newPos.z = Z;
            transform.position = newPos;
            transform.localScale = Vector3.one;
            coreRenderer.PowerupType = VirtualPowerup.PowerupType;
        } else {
            transform.localScale = Vector3.zero;
        }
    }
}
