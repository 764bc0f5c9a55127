/*
 * Renders a virtual axon that takes its spawning origin's fungi color, blinks and snaps to
 * position on start. It has no destroy delay, no reset work and no animated resizing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VirtualAxonRenderer : AxonRenderer {
    public VirtualAxon VirtualAxon;
    public override float Z => VirtualAxon.Z - 0.1f;
    public override float DestroyTime => 0;

    public override void SmoothVirtualDestroy() {
        base.SmoothVirtualDestroy();
    }

    public override void Reset() {
        return;
    }

    protected override void DoAnchor() {
        coreRenderer.Anchor = Unit.IsAnchor ? 1 : 0 ;
        
    }

    public override void OnStartAfterInit() {
        
        Tint = VirtualAxon.spawnHandle.Origin.Fungi.Color;
        StartBlinking();
        UpdatePosAndTransport();
    }

    /// <summary>
    /// Replaces the sizing animation: it clears sizeMeRoutine and ends after one frame without
    /// changing size.
    /// </summary>
    protected override IEnumerator springSizeMe(float target, float d) {
        sizeMeRoutine = null;
        yield return null;

    }
}
