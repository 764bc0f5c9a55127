/*
 * Moves a powerup pickup through a state machine: free on the map, travelling along an axon,
 * arrived at a node, engaged on a node, or destroyed. DeriveState picks the next state from a
 * given node or axon, and SetState applies it. SetState moves event subscriptions and
 * registrations from the old axon and node to the new ones, and raises OnStateChange when anything
 * differs. FixedUpdate advances the current state each tick, and events from the node or axon
 * (destroy, anchorize, invert) force a new state. Serialization stores the axon and node as keys,
 * which FinalizeDeserialization resolves and passes back through SetState.
 */
using System;
using System.IO;
using UnityEngine;

public class Powerup : EnergyUnit
{
    /// <summary>
    /// Set by SetFunctions. ScatterFunction is called without a null check on every path to Free,
    /// and ReceiveBulkFunction on Bulk engagement, so both must be set before those paths run.
    /// </summary>
    Action<Node> ReceiveBulkFunction = null;
    Action<Powerup> AutoLeechFunction = null;

    public Action<Powerup> OnStateChange = null;
    Func<Vector2, Vector2> ScatterFunction = null;
    /// <summary>
    /// The last free position; it is serialized instead of _position and restored through SetState.
    /// </summary>
    Vector2 freePosition;

    private void Awake ()
    {
        SharedRenderer = GetComponent<PowerupRenderer>();
    }

    public void SetFunctions (Func<Vector2, Vector2> scatter, Action<Node> bulkFunction, Action<Powerup> autoLeechFunction)
    {
        ScatterFunction = scatter;
        ReceiveBulkFunction = bulkFunction;
        AutoLeechFunction = autoLeechFunction;
    }

    /// <summary>
    /// States are written as ints by Serialize, so changing the values breaks stored data.
    /// </summary>
    public enum PowerupState : int
    {
        Free = 0,
        Travelling = 1,
        Arrived = 2,
        ClientWaitingForStateChange = 3,
        ClientWaitingForStateChangeAfterNodeDestroy = 4,
        Engaged = 5,
        Destroyed = 6
    }

    public override UnitTypes UnitType => UnitTypes.Powerup;
    
    public Powerups.PowerupTypes PowerupType { get; protected set; }

    public Axon CurrentAxon { get; protected set; }

    public Node CurrentNode { get; protected set; }

    public int CurrentTravel { get;  protected set; }

    public int EngagedTicksLeft { get; protected set; }

    /// <summary>
    /// Returns a display label per type; None and unlisted types give "?".
    /// </summary>
    public string Description
    {
        get
        {
            switch (PowerupType)
            {
                default: return "?";
                case Powerups.PowerupTypes.Bulk: return "Bulk";
                case Powerups.PowerupTypes.Haste: return "Speed";
                case Powerups.PowerupTypes.Long: return "Range";
                case Powerups.PowerupTypes.AutoLeech: return "Auto";
                case Powerups.PowerupTypes.Cut: return "Cut";
            }
        }
    }

    public override void OnStart()
    {
        base.OnStart();
        // DoCurrentState copies the position here before each tick moves it.
        PrevPosition = Position;
    }

    protected override void Reset()
    {
        base.Reset();
        // Clearing the pending keys stops a later FinalizeDeserialization from reattaching a
        // recycled instance to a stale axon or node.
        pendingCurrentAxonKey = -1;
        pendingCurrentNodeKey = -1;
        // Mirrors the detaching done in SetState, so a reset instance leaves no handlers or
        // registrations on its old axon or node.
        if (CurrentAxon != null)
        {
            CurrentAxon.OnInvert -= OnAxonInvert;
            CurrentAxon.WillReturnToPool -= OnAxonWillDestroy;
            CurrentAxon.OnAnchorized -= OnAxonAnchorized;
            CurrentAxon.RemovePowerup(this);
        }
        if (CurrentNode != null)
        {
            CurrentNode.WillReturnToPool -= OnNodeWillDestroy;
            CurrentNode.OnAnchorized -= OnNodeAnchorized;
            CurrentNode.OnIsLeechedByNode -= OnNodeIsLeeched;
            CurrentNode.RemovePowerup(this);
        }
        CurrentAxon = null;
        CurrentNode = null;
        OnStateChange = null;
        State = PowerupState.Destroyed;
    }

    public void SetPowerupType (Powerups.PowerupTypes powerupType)
    {
        PowerupType = powerupType;
    }
    
    public PowerupState State { get; protected set; }

    /// <summary>
    /// The setter also updates freePosition; SetState writes _position directly for the other
    /// states, so freePosition keeps the last free spot.
    /// </summary>
    public override Vector2 Position
    {
        set
        {
            freePosition = _position = value;
        }
        get
        {
            return _position;
        }
    }

    public Vector2 PrevPosition { get; protected set; }

    public virtual void Grab(Node grabber)
    {
        // OnStateChange fires below even if DeriveState changed nothing.
        DeriveState(grabber, null);
        OnStateChange?.Invoke(this);
    }

    public virtual void SetSpawnEnabled()
    {
    }

    public void SetNoSpawn()
    {
    }

    void OnAxonInvert ()
    {
        // From and To swap on inversion, so travel is mirrored: with length 10, a travel of 3
        // becomes 7.
        CurrentTravel = CurrentAxon.TravelLength - CurrentTravel;
    }

    public void SetState (PowerupState state, Node node, Axon axon, int travel, Vector2 position = default)
    {
        // Compared before any field is written; only a difference in state, travel, node, axon or
        // position raises OnStateChange.
        bool stateChanged = state != State || travel != CurrentTravel || node != CurrentNode || axon != CurrentAxon || position != Position;

        State = state;
        // The old axon is always unsubscribed before the new one is subscribed, even when they are
        // the same, so each handler stays attached once.
        if (CurrentAxon != null)
        {
            CurrentAxon.OnInvert -= OnAxonInvert;
            CurrentAxon.WillReturnToPool -= OnAxonWillDestroy;
            CurrentAxon.OnAnchorized -= OnAxonAnchorized;
            CurrentAxon.RemovePowerup(this);
        }
        CurrentAxon = axon;
        if (CurrentAxon != null)
        {
            axon.OnInvert += OnAxonInvert;
            axon.WillReturnToPool += OnAxonWillDestroy;
            axon.OnAnchorized += OnAxonAnchorized;
            axon.AddPowerup(this);
        }
        if (CurrentNode != null)
        {
            CurrentNode.WillReturnToPool -= OnNodeWillDestroy;
            CurrentNode.OnAnchorized -= OnNodeAnchorized;
            CurrentNode.OnIsLeechedByNode -= OnNodeIsLeeched;
            CurrentNode.RemovePowerup(this);
        }
        CurrentNode = node;
        if (CurrentNode != null)
        {
            CurrentNode.WillReturnToPool += OnNodeWillDestroy;
            CurrentNode.OnAnchorized += OnNodeAnchorized;
            CurrentNode.OnIsLeechedByNode += OnNodeIsLeeched;
            // Nodes take the powerup through SetPowerup, while axons use AddPowerup.
            CurrentNode.SetPowerup(this);
        }
        CurrentTravel = travel;
        // Every state other than Free counts as leeched.
        IsLeeched = State != PowerupState.Free;
        switch (state)
        {
            case PowerupState.Free:
                _position = freePosition = position;
                break;
            case PowerupState.Engaged:
                _position = position;
                // For example, AutoLeech gets 250 ticks and Haste 99999; types with 0 ticks are
                // destroyed on their first engaged tick.
                EngagedTicksLeft = Powerups.GetTicks(PowerupType);
                if (PowerupType == Powerups.PowerupTypes.AutoLeech)
                {
                    OnAutoLeechEngaged();
                }
                break;
            // Arrived needs a non-null node and Travelling a non-null axon, because both are
            // dereferenced here.
            case PowerupState.Arrived:
                _position = node.Position;
                break;
            case PowerupState.Travelling:
                _position = axon.From.Position;
                break;
        }
        if (stateChanged)
        {
            OnStateChange?.Invoke(this);
        }
    }

    protected virtual void OnAutoLeechEngaged()
    {

    }

    void DoCurrentState()
    {
        // Captured before this tick can move the powerup.
        PrevPosition = _position;
        switch (State)
        {
            case PowerupState.Engaged:
                FixedEngagedUpdate();
                break;
            case PowerupState.Arrived:
                if (CurrentNode != null)
                {
                    // On a leeched node, the powerup passes to the leecher if it can hold it.
                    // Otherwise it moves onto the node's single outgoing axon, and if neither
                    // applies it stays Arrived.
                    if (CurrentNode.IsLeeched)
                    {
                        if (CanArriveAt(CurrentNode.LeechedBy))
                        {
                            DeriveState(CurrentNode.LeechedBy, null);
                        }
                    }
                    else
                    {
                        if (CurrentNode.GetTheOneOutAxon(out Axon nextAxon))
                        {
                            DeriveState(null, nextAxon);
                        }
                    }
                }
                else
                {
                    Debug.LogError("PU state is arrived but currentnode is null");
                }
                break;
            case PowerupState.Travelling:
                if (CurrentAxon != null)
                {
                    // TravelAlong returns the new progress; for example, 4 of 10 places the
                    // powerup 40% of the way from From to To.
                    CurrentTravel = CurrentAxon.TravelAlong(this);
                    float dist = (float)CurrentTravel / CurrentAxon.TravelLength;
                    _position = Vector2.Lerp(CurrentAxon.From.Position, CurrentAxon.To.Position, dist);

                    // Arrival needs full length and a To node that can hold it; otherwise the
                    // powerup waits at the end and retries next tick.
                    if (CurrentTravel == CurrentAxon.TravelLength && CanArriveAt(CurrentAxon.To))
                    {
                        DeriveState(CurrentAxon.To, null);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// A given node wins over a given axon. With a node: take its single outgoing axon if that axon
    /// can carry the powerup, else stay at the node if it can hold it, else scatter. With only an
    /// axon: travel on it, else arrive at its From node, else scatter. With neither: scatter from
    /// the current position.
    /// </summary>
    public virtual void DeriveState (Node node, Axon axon)
    {
        if (node != null)
        {
            if (node.CanHoldPowerup(this))
            {
                if (node.GetTheOneOutAxon(out Axon theOneAxon) && theOneAxon.CanCarryPowerup(this))
                {
                    SetState(PowerupState.Travelling, null, theOneAxon, 0);
                }
                else
                {
                    SetState(PowerupState.Arrived, node, null, 0);
                }
            }
            else
            {
                if (node.GetTheOneOutAxon(out Axon theOneAxon) && theOneAxon.CanCarryPowerup(this))
                {
                    SetState(PowerupState.Travelling, null, theOneAxon, 0);
                }
                else
                {
                    SetState(PowerupState.Free, null, null, 0, ScatterFunction(_position));
                }
            }
        }
        else if (axon != null)
        {
            if (axon.CanCarryPowerup(this))
            {
                SetState(PowerupState.Travelling, null, axon, 0);
            }
            else if (axon.From.CanHoldPowerup(this))
            {
                SetState(PowerupState.Arrived, axon.From, null, 0);
            }
            else
            {
                SetState(PowerupState.Free, null, null, 0, ScatterFunction(_position));
            }
        }
        else
        {
            SetState(PowerupState.Free, null, null, 0, ScatterFunction(_position));
        }
    }

    public override void SmoothDestroy()
    {
        base.SmoothDestroy();
        // Set after the base call, so the state reads Destroyed from then on.
        State = PowerupState.Destroyed;
    }

    /// <summary>
    /// On node removal, Free and other unlisted states ignore it, Arrived scatters and Engaged
    /// destroys the powerup.
    /// </summary>
    protected virtual void OnNodeWillDestroy (BaseUnit node)
    {
        switch (State)
        {
            case PowerupState.Free:
                break;
            case PowerupState.Arrived:
                DeriveState(null, null);
                break;
            case PowerupState.Engaged:
                SmoothDestroy();
                break;
        }
    }

    protected virtual void OnNodeIsLeeched(EnergyUnit unit, Node by)
    {
    }

    protected virtual void OnAxonWillDestroy(BaseUnit axon)
    {
        switch (State)
        {
            case PowerupState.Travelling:
                // A travelling powerup whose axon is removed continues from that axon's To node.
                DeriveState((axon as Axon).To, null);
                break;
            default:
                Debug.LogError($"{nameof(OnAxonWillDestroy)} but state is not travelling");
                break;
        }
    }

    protected virtual void OnNodeAnchorized(BaseUnit unit)
    {
        if (State == PowerupState.Engaged)
        {
            SmoothDestroy();
        }
        else
        {
            DeriveState(null, null);
        }
    }

    protected virtual void OnAxonAnchorized(BaseUnit unit)
    {
        // On anchorizing, the powerup goes back to the axon's From node if it can hold it;
        // otherwise it scatters.
        if (CanArriveAt(CurrentAxon.From))
        {
            DeriveState(CurrentAxon.From, null);
        }
        else
        {
            SetState(PowerupState.Free, null, null, 0, ScatterFunction(_position));
        }
    }

    bool CanArriveAt(Node to)
    {
        if (to == null)
        {
            Debug.LogError("OnWantsArrival null");
        }
        if (!to.CanHoldPowerup(this))
        {
            return false;
        }
        return true;
    }

    bool CanContinueAt(Node to)
    {
        return !to.IsHoldingPowerup;
    }

    void OnWantsCarry (Axon axon)
    {
        if (!axon.CanCarryPowerup(this))
        {
            SetState(PowerupState.Arrived, axon.From, null, 0);
        }
        else
        {
            SetState(PowerupState.Travelling, null, axon, 0);
        }
    }

    /// <summary>
    /// Bulk hands the node to ReceiveBulkFunction and is destroyed, as are Long and Cut. Haste
    /// engages only on a node that is leeched or leeching, and AutoLeech engages always. The
    /// renderer is notified in every case.
    /// </summary>
    public virtual void Engage (Node onNode)
    {
        switch (PowerupType)
        {
            case Powerups.PowerupTypes.Bulk:
                ReceiveBulkFunction(onNode);
                SmoothDestroy();
                break;
            case Powerups.PowerupTypes.Long:
                SmoothDestroy();
                break;
            case Powerups.PowerupTypes.Cut:
                SmoothDestroy();
                break;
            case Powerups.PowerupTypes.AutoLeech:
                SetState(PowerupState.Engaged, onNode, null, 0, onNode.Position);
                break;
            case Powerups.PowerupTypes.Haste:
                if (onNode.IsLeeched || onNode.IsLeeching)
                {
                    SetState(PowerupState.Engaged, onNode, null, 0, onNode.Position);
                }
                else
                {
                    SmoothDestroy();
                }
                break;
            default:
                SetState(PowerupState.Engaged, onNode, null, 0, onNode.Position);
                break;
        }
        SharedRenderer?.OnEngage(onNode);
    }

    protected virtual void FixedEngagedUpdate()
    {
        // Clamped at 0, so the destroy check below still fires on a count that was already 0.
        EngagedTicksLeft = Mathf.Max(0, EngagedTicksLeft - 1);
        switch (PowerupType)
        {
            case Powerups.PowerupTypes.AutoLeech:
                AutoLeechFunction?.Invoke(this);
                break;
        }
        // Skips the destroy for an instance already going back to the pool.
        if (!IsReturningToPoolOrInPool)
        {
            if (EngagedTicksLeft == 0)
            {
                SmoothDestroy();
            }
        }
    }

    protected virtual void Disengage()
    {
        SmoothDestroy();
    }

    public override int Energy => 0;

    public override bool IsBurstingAndTransporting => false;

    public override bool IsFull => false;

    public override void OnEnergyDepleted()
    {

    }

    public override void FixedUpdate()
    {
        // With NoPhysics set, the state machine freezes in place.
        if (Mods.NoPhysics)
            return;
        DoCurrentState();
    }

    public override SuperGrid2D.IConvex2D GetSmallShape() => new SuperGrid2D.Point(Position);

    public override SuperGrid2D.IConvex2D GetTShape() => GetSmallShape();

    /// <summary>
    /// -1 means no axon or node; Reset clears these, and Deserialize fills them.
    /// </summary>
    int pendingCurrentAxonKey = -1;
    int pendingCurrentNodeKey = -1;

    /// <summary>
    /// The field order here must match Deserialize: free position, type, state, axon key, node key,
    /// travel.
    /// </summary>
    public override void Serialize(BinaryWriter writer)
    {
        Util.Serialization.WriteVector2(freePosition, writer);
        writer.Write ((int)PowerupType);
        writer.Write ((int)State);
        writer.Write (CurrentAxon == null ? -1 : CurrentAxon.Key);
        writer.Write (CurrentNode == null ? -1 : CurrentNode.Key);
        writer.Write (CurrentTravel);
    }

    public override void Deserialize(BinaryReader reader)
    {
        // Only keys are read here; references are resolved in FinalizeDeserialization, once every
        // unit can be looked up.
        freePosition = Util.Serialization.ReadVector2(reader);
        PowerupType = (Powerups.PowerupTypes)reader.ReadInt32();
        State = (PowerupState)reader.ReadInt32();
        pendingCurrentAxonKey = reader.ReadInt32();
        pendingCurrentNodeKey = reader.ReadInt32();
        CurrentTravel = reader.ReadInt32();
    }

    public override void FinalizeDeserialization(UnitManager unitManager)
    {
        base.FinalizeDeserialization(unitManager);

        Axon axon = null;
        Node node = null;
        if (pendingCurrentAxonKey >= 0)
        {
            axon = unitManager.AllAxons[pendingCurrentAxonKey];
        }
        if (pendingCurrentNodeKey >= 0)
        {
            node = unitManager.AllNodes[pendingCurrentNodeKey];
        }
        // State already holds the read value, so SetState re-attaches events and sets the
        // position, and fires OnStateChange only if some other field differs.
        SetState(State, node, axon, CurrentTravel, freePosition);
        unitManager.RegisterUnit(this);
    }

}
