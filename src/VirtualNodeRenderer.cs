/*
 * Renders the node preview for a pending spawn, tinted with the origin fungi's colour, drawn in
 * the UI queue, blinking and starting at zero scale.
 */
using UnityEngine;

public class VirtualNodeRenderer : NodeCoreRenderer {
    public VirtualNode VirtualNode;
    
    public override void OnStartAfterInit() {
        Tint = this.VirtualNode.spawnHandle.Origin.Fungi.Color;
        coreRenderer.UIQueue = true;
        StartBlinking(0.15f, 0f);
        scale = SpawnScale = 0.0000f;
    }

    /// <summary>
    /// Overridden with an empty body, so this renderer does nothing on reset.
    /// </summary>
    public override void Reset() {}

    protected override void Update() {
        base.Update();
    }
}
