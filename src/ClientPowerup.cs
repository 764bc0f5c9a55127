using UnityEngine;
using Vector2 = UnityEngine.Vector2;
using JetBrains.Annotations;

// Client possesses very limited powerup functionality.
public class ClientPowerup : Powerup, ISyncable {
    public void OnServerDestroy() {
        // The base destroy runs only when the server says so; the client's own SmoothDestroy is a
        // no-op.
        base.SmoothDestroy();
    }

    public override void SmoothDestroy() {
        // nothing
    }

    public void Rectify(int energy) {
        // obsolete
    }

    public void Tick() {
        FixedUpdate();
    }

    public override void OnOutOfBounds() {
        // nothing
    }

    public override void Grab(Node grabber) {
        SharedRenderer?.OnPowerubGrab(grabber);
    }

    public override void Engage(Node onNode) { // not actually needed
        SharedRenderer?.OnEngage(onNode);
    }

    /* --- */

    protected override void OnNodeWillDestroy(BaseUnit node) {
        // The client drops its node and waits for the server to report the new state.
        CurrentNode = null;
        State = PowerupState.ClientWaitingForStateChangeAfterNodeDestroy;
    }

    protected override void OnNodeIsLeeched(EnergyUnit unit, Node by) {
        // Client doesnt care rip
    }
    
    protected override void OnAxonWillDestroy(BaseUnit axon) {
        CurrentAxon = null;
        State = PowerupState.ClientWaitingForStateChange;
    }

    protected override void OnNodeAnchorized(BaseUnit unit) {
        CurrentNode = null;
        State = PowerupState.ClientWaitingForStateChange;
    }

    protected override void OnAxonAnchorized(BaseUnit unit) {
        CurrentAxon = null;
        State = PowerupState.ClientWaitingForStateChange;
    }

    protected override void OnAutoLeechEngaged() {
        base.OnAutoLeechEngaged();
        SpawnRange2.BindAutoLeecher(this);
    }

    /* --- */

    public override void DeriveState(Node node, Axon axon) {
        // do nothing
    }

    public override void SetSpawnEnabled() {
        // do nothing
    }

    protected override void FixedEngagedUpdate() {
        // Client doesnt check anything - it must receive events.
        EngagedTicksLeft = Mathf.Max(0, EngagedTicksLeft - 1);
    }

    protected override void Disengage() {
        // wait for confirmation, state changed will be set by onNodeWillDestroy as the node is destroyed in the next tick.
        CurrentNode = null;
        State = PowerupState.ClientWaitingForStateChangeAfterNodeDestroy;
    }
}
