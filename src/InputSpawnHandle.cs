/*
 * Tracks a drag from an origin node to a world position and turns its end into a spawn result.
 * DragTo and Update pick the unit under the aim through the controller, choose a spawn type, check
 * validity and preview the energy cost on the origin. Finish then builds a New, Merge, Leech,
 * GrabPU or axon-inversion result, while Abort and origin destruction only clean up. Each exit
 * stops origin spawning where possible, stops blinking units, unbinds events and invokes the
 * finish callback. Update runs at most once per rendered frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InputSpawnHandle : SpawnHandle {
    /// <summary>
    /// Unit under the aim. It is set by findTargetUnit and cleared when rejected there or when it
    /// returns to the pool. Update subscribes to its WillReturnToPool event.
    /// </summary>
    EnergyUnit targetUnit;
    Vector2 targetPosition;
    VirtualNode virtualNode;
    VirtualAxon virtualAxon;
    VirtualPowerup virtualPowerup;
    /// <summary>
    /// Frame of the last Update pass; it starts at -1, which no rendered frame count matches, so
    /// the first call from the constructor runs.
    /// </summary>
    int lastUpdatedFrame;
    /// <summary>
    /// Keys of units made to blink by the last crossing pass. Each pass stops those no longer
    /// crossed, and cleanup passes an empty set to stop them all.
    /// </summary>
    HashSet<int> prevBlinkers;
    Action FinishCallback;
    IFindTargetUnit controllerFindTargetUnit;
    bool AllowAxonInversion;
    /// <summary>
    /// Set by Update when the drag would merge into a unit already linked to the origin by an
    /// invertible axon; Finish then returns an inversion of invertAxonKey instead of a spawn.
    /// </summary>
    bool IsReplacingAxon;
    bool ReplacingAxonShouldInvert;
    int invertAxonKey;
    Axon OriginalAxon;
    public SpawnOptions.SpawnTypes FinishMethod { get; private set; }
    public bool Invalid { get; private set; }
    public Node Origin { get { return originNode; } }
    public Node SpawnVirtualNode { get { return virtualNode; } }
    /// <summary>
    /// Fixed threshold of 1.725 world units: a target 1.5 units from the origin counts as too
    /// close, one 2 units away does not.
    /// </summary>
    public bool TooCloseToOrigin { get { return Vector2.Distance(OriginPosition, targetPosition) < 1.725f; } }

    public InputSpawnHandle(Node fromNode, bool powerup, bool allowAxonInversion, IFindTargetUnit localInputController, Vector3 worldPos,
    Action finishCallback, Session session) : base(fromNode, powerup, session)
    {
        lastUpdatedFrame = -1;
        prevBlinkers = new HashSet<int>();
        FinishCallback = finishCallback;
        controllerFindTargetUnit = localInputController;
        targetPosition = worldPos;

        AllowAxonInversion = allowAxonInversion;
        virtualNode = VirtualNode.Create(this, session);

        virtualAxon = VirtualAxon.Create(this, session);

        virtualPowerup = VirtualPowerup.Create(this, session);

        // Runs the first Update, so target, spawn type, validity and the energy preview are set as
        // soon as the handle exists.
        DragTo(worldPos);
    }

    /// <summary>
    /// Cleans up like Abort, then turns the last Update's decision into a result. An axon inversion
    /// takes precedence over FinishMethod, New spawns at the virtual node's position, and any other
    /// type yields an empty result.
    /// </summary>
    public virtual InputSpawnHandleResult Finish() {
        if (!OriginDestroyed) {
            originNode.StopSpawningFrom();
        } else {
            Debug.LogWarning("ORIGIN DESTROYED SPAWNHANDLE");
        }
        // An empty current set makes StopBlinkers stop every unit still blinking from the last
        // pass.
        StopBlinkers(new HashSet<int>(), prevBlinkers);
        HasFinishedOrAborted = true;
        unbindEvents();
        // The callback runs before the result is built, with HasFinishedOrAborted already true.
        FinishCallback?.Invoke();

        if (IsReplacingAxon) {
            return new InputSpawnHandleResult(new SpawnInvertAxon(invertAxonKey, ReplacingAxonShouldInvert));
        }

        switch(FinishMethod) {
            case SpawnOptions.SpawnTypes.New:
                return new InputSpawnHandleResult(New(virtualNode.Position));
            case SpawnOptions.SpawnTypes.Merge:
                return new InputSpawnHandleResult(Merge(targetUnit));
            case SpawnOptions.SpawnTypes.Leech:
                return new InputSpawnHandleResult(Leech(targetUnit));
            case SpawnOptions.SpawnTypes.GrabPU:
                return new InputSpawnHandleResult(GrabPU(targetUnit));
        }
        return new InputSpawnHandleResult();
    }

    public void Abort() {
        HasFinishedOrAborted = true;
        if (!OriginDestroyed) {
            originNode.StopSpawningFrom();
        } else {
            Debug.LogWarning("ORIGIN DESTROYED SPAWNHANDLE");
        }
        StopBlinkers(new HashSet<int>(), prevBlinkers);
        unbindEvents();
        FinishCallback?.Invoke();
    }

    /// <summary>
    /// Runs when the origin is about to be destroyed. It releases the origin's spawning state and
    /// the blinkers without producing a result and without setting HasFinishedOrAborted.
    /// </summary>
    protected override void onOriginWillDestroy(BaseUnit unit) {
        Debug.Log("SPAWNHANDLE ORIGIN WILL DESTROY");
        unbindEvents();
        originNode.StopSpawningFrom();
        base.onOriginWillDestroy(unit);
        StopBlinkers(new HashSet<int>(), prevBlinkers);
        FinishCallback?.Invoke();
    }

    /// <summary>
    /// Returns an axon only when the new target is already linked to the origin and that link may
    /// be inverted: inversion allowed, no powerup in use, and CanInvert. The chosen unit is left in
    /// targetUnit as a side effect. It is cleared when it is the origin, or when it is linked to
    /// the origin but the axon can't be inverted.
    /// </summary>
    Axon findTargetUnit(Vector2 worldPos) {
        //Unbind
        if(targetUnit != null) {
            // Drops the previous target's subscription; Update subscribes the new target after the
            // search.
            targetUnit.WillReturnToPool -= onTargetUnitWillDestroy;
        }

        //Find

        targetUnit = controllerFindTargetUnit.findTargetUnit(worldPos, Origin.Position, UsesLongPowerup ? Origin.LongRange : Origin.Range);
        // The search radius is the origin's LongRange with a long powerup and its Range otherwise;
        // the origin itself is rejected as a target.
        if (targetUnit == Origin) {
            targetUnit = null;
        }
        Axon axonlike;
        if (targetUnit != null && targetUnit.IsLinkedTo(Origin, out axonlike)) {
            if (AllowAxonInversion && !UsesPowerup && axonlike.CanInvert) {
                return axonlike;
            } else {
                targetUnit = null;
                return null;
            }
        }
        return null;
    }

    public void DragTo(Vector2 worldPos) {
        targetPosition = worldPos;

        Update();
    }

    public Vector2 TargetPosition { get { return targetPosition; } }

    public void Update () {
        // This function and its frame-based limitation is a hotfix because we now require
        // to apply global physics calculations via mods and arbitrary duplicate calls to
        // this otherwise have caused object pool errors at the spawn confirm function.
        if (Time.renderedFrameCount == lastUpdatedFrame) {
            return;
        }
        lastUpdatedFrame = Time.renderedFrameCount;

        // A powerup requested earlier is dropped once it can no longer be used, before targeting
        // and validation read it.
        if (wantsToUsePowerup && !CanUsePowerup) {
            wantsToUsePowerup = false;
        }

        Axon invertee = findTargetUnit(targetPosition);

        //Rebind
        if(targetUnit != null) {
            targetUnit.WillReturnToPool += onTargetUnitWillDestroy;
        }

        // Any type other than New snaps the aim to the target's position, so validation, crossings
        // and the cost preview use that exact point.
        FinishMethod = GetSpawnType(targetUnit);
        if(FinishMethod != SpawnOptions.SpawnTypes.New) {
            // Improve aiming by snapping to target considering approach mode.
            targetPosition = targetUnit.Position;
        }

        if (AllowAxonInversion && FinishMethod == SpawnOptions.SpawnTypes.Merge && invertee != null) {
            IsReplacingAxon = true;
            invertAxonKey = invertee.Key;
            // Invert only when the axon doesn't start at the origin: an axon from target to origin
            // gives true, one from origin to target gives false.
            ReplacingAxonShouldInvert = invertee.From != Origin;
            OriginalAxon = invertee;
            // An inversion skips ValidateAll and is treated as valid.
            Invalid = false;
        } else {
            IsReplacingAxon = false;
            OriginalAxon = null;
            Invalid = !ValidateAll(targetPosition, targetUnit);
        }

        //Powerup crossings.
        if (UsesCutPowerup) {
            // With a cut powerup, the axons crossed by the origin-to-target segment, and the
            // endpoints BuildBlinkers selects, blink as a preview.
            DoCutCrossings();
        }

        if (!OriginDestroyed) { // It happens, I don't think it makes a big difference, but better safe than sorry. We'll see if theres a much weirder crash repercussion.
            if (HasFinishedOrAborted) {
                Debug.LogWarning("SPAWNHANDLE UPDATING WHILE FINISHED");
            }
            // An invalid drag shows the origin's full pure energy with no cost deducted, and skips
            // the prediction.
            if(Invalid) {
                originNode.SetSpawningFrom(originPureEnergy, UsesPowerup);
                return; //dont update if impossible.
            }
            int prediction = RequiredEnergy (targetPosition, session.Mods);

            // Shows what the origin keeps after spawning, never below 1: pure energy 10 with a
            // predicted cost of 4 shows 6, and with a cost of 12 shows 1.
            originNode.SetSpawningFrom(Mathf.Max(originPureEnergy - prediction, 1), UsesPowerup);
        }
    }

    /// <summary>
    /// True only while a Merge targets a unit that is leeching; false with no target or any other
    /// spawn type.
    /// </summary>
    public bool MergeTargetIsLeeching {
        get {
            if (targetUnit == null) {
                return false;
            }
            if (FinishMethod != SpawnOptions.SpawnTypes.Merge) {
                return false;
            }
            return targetUnit.IsLeeching;
        }
    }

    /// <summary>
    /// Same guards as MergeTargetIsLeeching, but reports whether the merge target is being leeched.
    /// </summary>
    public bool MergeTargetIsLeeched {
        get {
            if (targetUnit == null) {
                return false;
            }
            if (FinishMethod != SpawnOptions.SpawnTypes.Merge) {
                return false;
            }
            return targetUnit.IsLeeched;
        }
    }

    /// <summary>
    /// Like DoCutCrossings, but queries only the anchor crossings owned by this handle's fungi
    /// along the origin-to-target segment.
    /// </summary>
    void DoAnchorCrossings () {
        HashSet<int> crossedAxons = session.UnitManager.Query.GetOwnedAnchorCrossings (
            OriginPosition, targetPosition, fungiKey, true
        );
        HashSet<int> currentBlinkers = BuildBlinkers (crossedAxons);
        StartBlinkers (currentBlinkers);
        StopBlinkers (currentBlinkers, prevBlinkers);
        prevBlinkers = currentBlinkers;
    }

    void DoCutCrossings() {
        HashSet<int> crossedAxons = session.UnitManager.Query.GetAllCrossings(OriginPosition, targetPosition);
        HashSet<int> currentBlinkers = BuildBlinkers (crossedAxons);
        StartBlinkers(currentBlinkers);
        StopBlinkers(currentBlinkers, prevBlinkers);
        prevBlinkers = currentBlinkers;
    }

    /// <summary>
    /// Collects the crossed axon keys plus each axon's To and From node keys. An endpoint is left
    /// out when its HasOrIsRoot check against the crossed set is true, and the Contains check skips
    /// that test for endpoints already added.
    /// </summary>
    HashSet<int> BuildBlinkers (HashSet<int> disappearingAxons) {
        var blinkers = new HashSet<int> ();
        foreach (var key in disappearingAxons) {
            blinkers.Add (key);
            var to = session.UnitManager.AllAxons[key].To;
            var from = session.UnitManager.AllAxons[key].From;

            if (!blinkers.Contains (to.Key) && !to.HasOrIsRoot (disappearingAxons)) {
                blinkers.Add (to.Key);
            }
            if (!blinkers.Contains (from.Key) && !from.HasOrIsRoot (disappearingAxons)) {
                blinkers.Add (from.Key);
            }
        }
        return blinkers;
    }

    /// <summary>
    /// Units already blinking are left as they are, so repeated passes don't call StartBlinking on
    /// them again.
    /// </summary>
    void StartBlinkers(HashSet<int> blinkers) {
        foreach(var blinker in blinkers) {
            var unit = session.UnitManager.AllUnits[blinker];
            if(!unit.SharedRenderer.IsBlinking) {
                unit.SharedRenderer.StartBlinking(GameConstants.DefaultBlinkTempo, 0.15f);
            }
        }
    }
    /// <summary>
    /// Stops only units that blinked in the previous pass but not in the current one; TryGetValue
    /// skips units removed since that pass.
    /// </summary>
    void StopBlinkers(HashSet<int> currentBlinkers, HashSet<int> previousBlinkers) {
        foreach(var oldBlinker in previousBlinkers) {
            if(!currentBlinkers.Contains(oldBlinker)) {
                BaseUnit unit;
                if(session.UnitManager.AllUnits.TryGetValue(oldBlinker, out unit) && unit.SharedRenderer.IsBlinking) {
                    unit.SharedRenderer.StopBlinking();
                }
            }
        }
    }

    /// <summary>
    /// Fired by the target's WillReturnToPool event. Clearing the target keeps the handle from
    /// pointing at a pooled unit until the next Update picks a new one.
    /// </summary>
    void onTargetUnitWillDestroy(BaseUnit unit) {
        targetUnit = null;
    }
}
