/*
 * Renders a short-lived virtual axon showing a grab from a powerup to the grabbing node. The base
 * class's per-frame update, fixed update, startup and destroy behaviour are all replaced with
 * no-ops.
 */
using UnityEngine;

public class VirtualAxonGrabRenderer : AxonRenderer {
    public override float Z => VirtualAxon.Z - 0.1f;
    public void Grab(Node origin, Powerup powerup) {
        Tint = origin.Fungi.Color;
        // Transport from Node to Powerup
        var nodePos = origin.Position;
        var grabPos = (Vector2)powerup.gameObject.transform.position;
        coreRenderer.TransportOffset = 0;
        coreRenderer.Transporting = 1;
        coreRenderer.Sharpness = 1;
        // Calls contract with the powerup position first and the node position second, over 0.5 s.
        springRoutine = StartCoroutine(contract(grabPos, nodePos, 0.5f));
    }

    protected override void Update() {
    }

    public override void Reset() {
        springRoutine = null;
    }

    public override void OnStartAfterInit() {
    }

    protected override void FixedUpdate() {
    }

    public override void SmoothVirtualDestroy() {
    }
}
