using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using JetBrains.Annotations;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using Util;
using Vector2 = UnityEngine.Vector2;
using static UnitManager;

/// <summary>
/// A collection of nodes & axons, representing a player
/// </summary>
public partial class Fungi : MonoBehaviour, ISerializableUnit
{
    #region Lifetime events, so inits, binds, actions and destroys

    /// <summary>
    /// The callback that will be called when this instance will get destroyed (dereferenced and released)
    /// </summary>
    public System.Action<Fungi> WillDestroy;

    #endregion

    #region Event callbacks

    public System.Action<Axon> AxonDidInvert;
    public System.Action<Axon> AxonDidDetach;
    
    public System.Action<Node> NodeDidBurst;
    public System.Action<Node> NodeDidAnchor;
    public System.Action<Node> NodeDidUpgradeRange;
    public System.Action<Node> NodeDidSpawn;

    #region Callbacks for the node's events
    
    public System.Action<Node> NodeWillDestroy;
    public System.Action<Node> NodeWasRemovedFromFungi;
    
    #endregion

    #region Callbacks for the axon's events

    public System.Action<Axon> AxonDidSpawn;

    #endregion

    public System.Action<Node, Node> NodeIsLeeched;
    public System.Action<Node> NodeAppears;
    public System.Action<Axon> AxonAppears;
    public System.Action<Powerup> GrabbedPU;

    #endregion
    
    #region State helpers

    protected UnitManager unitManager;

    public bool LastSpawnYieldedError;
    /// <summary>
    /// Holds whether this fungi has ever spawned a new unit (or merged)
    /// Used not to claim a Fungi that has been drawn with ctrl+leftmb but never actually played
    /// </summary>
    private bool hasEverSpawnedOrUpgraded;

    #endregion

    #region Deconstruction, Destroying and Releasing

    public bool IsDestroyed { get; private set; }
    public bool AFK => Controller == null || Controller.AFK;

    #endregion

    #region Getters

    public List<Axon> Axons => axons;
    public List<Node> Nodes => nodes;

    public bool DoSoundHooks { get; set; }

    public void BindToController(FungiController controller) {
        Controller = controller;
    }

    public int GetCalculatedEnergy() {
        int energy = 0;
        foreach (Node node in nodes) {
            energy += node.Energy;
        }
        return energy;
    }

    public bool IsControlledByAi =>
        Controller != null && (Controller.ControllerType == FungiController.SerializedControllerType.LocalAIController || Controller.ControllerType == FungiController.SerializedControllerType.ServerAIController);

    #endregion
    
    #region Operations for other classes

	public int Key { get; set; }
	public bool IsStar { get; set; }
	public float StarValue { get; private set; } = 0;

	void Update() {
		// StarValue eases toward 1 while IsStar is set and toward -1 otherwise, clamped at 0, so
		// it fades out instead of going negative.
		StarValue = Mathf.Max(0, Mathf.Lerp(StarValue, IsStar ? 1 : -1, Time.deltaTime));
	}

	public virtual Color Color {
        get => _color;
		set {
			// Alpha is forced to 1 whatever the caller passes.
			_color = new Color(value.r, value.g, value.b, 1);
			OnChangeColor?.Invoke(_color);
		}
	}
    
    /// <summary>
    /// Returns the first node with the highest energy
    /// May return null if this fungi only consists of dead nodes (Entity might be null then)
    /// </summary>
    /// <returns></returns>
    public Node GetLargestNode() {
        // Starts at 0, so a fungi whose nodes all hold 0 energy or less returns null.
        int largestEnergy = 0;
        Node largest = null;
        foreach (Node node in Nodes) {
            if (node.Energy > largestEnergy) {
                largestEnergy = node.Energy;
                largest = node;
            }
        }

        if (largest == null) {
            Debug.LogWarning($"LARGEST NODE NULL, ENERGY: {largestEnergy}");
        }
        return largest;
    }

	/// <summary>
	/// Returns a random node. May return null if there is no node.
	/// </summary>
	/// <returns></returns>
	public Node GetRandomNode() {
		if (nodes.Count == 0) return null;
		var index = UnityEngine.Random.Range(0, nodes.Count);
		// It has happened that nodes.count suddenly was zero... should not happen but might.
		return nodes[Mathf.Clamp(index, 0, nodes.Count-1)];
	}

    /// <summary>
    /// Smoothly kills this fungi. The nodes will fade away.
    /// </summary>
	public virtual void Kill() {
        if (IsDestroyed) return;
         
        // iterate backwards because the fungi gets destroyed in the process, removing nodes from the list
        for (int i = nodes.Count - 1; i >= 0; i--) {
            if (i < nodes.Count) nodes[i].SmoothDestroy();
        }
    }

	/* --- Lifetime operations --- */

	public FungiController Controller { get; private set; }
    public string PlayerName => Controller.PlayerName;


	public void InitNew(Vector2 worldPos, int energy, Color color, UnitManager unitManager, FungiController controller, int newNodeKey) {
        Controller = controller;
        this.unitManager = unitManager;

        Color = color;
        
        Node rootNode = unitManager.InstantiateNode(newNodeKey);
        rootNode.Position = worldPos;
        rootNode.SetEnergy(energy);
        rootNode.BindToFungi(this);
        
        nodes.Add(rootNode);
        
        RegisterNodeInternal(rootNode);
        unitManager.RegisterFungi(this);
        unitManager.RegisterUnit(rootNode);
    }

    public void InitDeserialized(BinaryReader reader, UnitManager unitManager, FungiController controller) {
        this.unitManager = unitManager;
        Controller = controller;
        Deserialize(reader);
    }

    #endregion

    #region Unity events & Deinit

    protected List<Axon> axons = new List<Axon>();
    protected List<Node> nodes = new  List<Node>();
    
    void OnDestroy() {
        // Guards against raising WillDestroy twice if the flag was already set.
        if (!IsDestroyed) { 
            WillDestroy?.Invoke(this);
        }
        IsDestroyed = true;
    }

    #endregion

    #region Operations used by spawning and such

    public virtual bool UpgradeNodeRange(Node node) {
        bool didUpgrade = unitManager.UpgradeNodeRange(node);
        if (didUpgrade) {
            hasEverSpawnedOrUpgraded = true;
            NodeDidUpgradeRange?.Invoke(node);
        }
        return didUpgrade;
    }

    public virtual bool Burst(Node node, int startEnergy) {
        bool didBurst = unitManager.Burst(node, startEnergy);
        if (didBurst) {
            NodeDidBurst?.Invoke(node);
        }
        return didBurst;
    }

    public virtual bool Anchor(Node node, int energyBefore) {
        bool didAnchor = unitManager.Anchor(node, energyBefore);
        if (didAnchor) {
            NodeDidAnchor?.Invoke(node);
        }
        return didAnchor;
    }

    public virtual void InvertAxon(Axon axon) {
        unitManager.InvertAxon(axon);
        AxonDidInvert?.Invoke(axon);
    }

    public virtual void DetachAxon(Axon axon) {
        unitManager.DetachAxon(axon);
        AxonDidDetach?.Invoke(axon);
    }

    /// <summary>
    /// Performs the spawn operation for the given SpawnOptions. The options must have been validated before.
    /// </summary>
    /// <param name="spawnOptions"></param>
    public virtual RemoteSpawnOptions DoSpawnOptions(SpawnOptions spawnOptions) {
        // Two new keys are drawn up front even for types that use one or none, so the options
        // carry a node key and an axon key either way.
        RemoteSpawnOptions remoteSpawnOptions = RemoteSpawnOptions.FromRegular(spawnOptions, unitManager.NewKey, unitManager.NewKey);
        DoSpawnOptions(remoteSpawnOptions);
        return remoteSpawnOptions;
    }

    public void DoSpawnOptions(RemoteSpawnOptions spawnOptions) {
        switch (spawnOptions.SpawnType) {
            case SpawnOptions.SpawnTypes.New:
                // Keys come from the options so every peer replaying the same spawn creates units
                // under the same keys.
                _spawnNew(spawnOptions, () => spawnOptions.NewNodeKey, () => spawnOptions.NewAxonKey);
                break;
            case SpawnOptions.SpawnTypes.Merge:
                _spawnMerge(spawnOptions, () => spawnOptions.NewAxonKey);
                break;
            case SpawnOptions.SpawnTypes.Leech:
                _spawnLeech(spawnOptions, () => spawnOptions.NewNodeKey, () => spawnOptions.NewAxonKey);
                break;
            case SpawnOptions.SpawnTypes.GrabPU:
                _grabPU(spawnOptions);
                break;
            case SpawnOptions.SpawnTypes.Invalid:
            default:
                break;
        }
    }

    IEnumerator waitAndCall(float d, Action callback) {
        yield return new WaitForSeconds(d);
        callback();
    }

	struct SpawnNewResult
	{
		public Node NewNode;
		public Axon NewAxon;
	}

	private SpawnNewResult _spawnNew(SpawnOptions options, Func<int> newNodeKey, Func<int> newAxonKey, bool register = true) {
		// Stays true on every early return and is cleared only once the spawn fully completes, so
		// callers can read it as the outcome of the last spawn.
		LastSpawnYieldedError = true;

		if (!unitManager.AllNodes.TryGetValue(options.OriginKey, out Node origin)) {
			FungiLogger.LogGlobalWarning("_spawnNew: OriginNode key not present");
			return default;
		}

		var newNode = unitManager.InstantiateNode(newNodeKey());
		newNode.Position = options.WorldPos;
		// depending on the type, it is spawned from or merged with this unit

		if (origin.IsAnchor) {
			newNode.MakeSecondaryAnchor();
		} else {
			newNode.SetEnergy(options.NewPureNodeEnergy);
		}

		newNode.BindToFungi(this);
		nodes.Add(newNode);

		var axon = unitManager.InstantiateAxon(newAxonKey());

		// to get the from and to
		axon.BindToFungi(this);
		axons.Add(axon);

		// A leech axon points from the new node back to the origin, the reverse of a normal spawn.
		if (options.SpawnType == SpawnOptions.SpawnTypes.Leech) {
			axon.SetFrom(newNode);
			axon.SetTo(origin);
		} else {
			axon.SetFrom(origin);
			axon.SetTo(newNode);
		}
		
		if (newNode == null) {
			throw new Exception("New new target node null");
		}

		if (origin == null) {
			throw new Exception("New new origin node null");
		}
		
		newNode.AddAxon(axon);
		origin.AddAxon(axon);
		
		hasEverSpawnedOrUpgraded = true;
		// Origin keeps what it had minus what the spawn cost, e.g. 50 - 20 leaves 30.
		origin.SetEnergy(options.OriginPureEnergy - options.TotalPureEnergy); // least amount of energywork so far

		// automatically kill things that line up with anchors
		// this includes crossings induced by anchors and killing the axon that lies across an anchor node
		// the leeching rendering bug was caused by this! For some reason, resetting leeches fixes the rendering
		unitManager.KillAnchorCrossings(axon, Key);
		
		// now kill axons that cross each other
		// for all fungis -> okay
		unitManager.KillAllCrossings(options.EngagedPowerupKey, axon);

		if (register) {
			RegisterAxonInternal(axon);
			RegisterNodeInternal(newNode);
			
			unitManager.RegisterUnit(newNode);
			unitManager.RegisterUnit(axon);
		}

        if (DoSoundHooks) {
            AxonAppears?.Invoke(axon);

            // wait until the axon has spawned before announcing the new node
            StartCoroutine(waitAndCall(axon.SharedRenderer.SpawnTime, () => NodeAppears?.Invoke(newNode)));
        }

		LastSpawnYieldedError = false;

		return new SpawnNewResult() { NewNode = newNode, NewAxon = axon };
	}

	/// <summary>
	/// Returns the new node and the new axon
	/// </summary>
	/// <param name="options"></param>
	/// <param name="newNodeKey"></param>
	/// <param name="newAxonKey"></param>
	/// <returns></returns>
	private SpawnNewResult _spawnLeech(SpawnOptions options, Func<int> newNodeKey, Func<int> newAxonKey) {
		LastSpawnYieldedError = true;

		EnergyUnit leechTarget;
		if (unitManager.AllNodes.ContainsKey(options.TargetKey))
			leechTarget = unitManager.AllNodes[options.TargetKey];
		else if (unitManager.AllFood.ContainsKey(options.TargetKey))
			leechTarget = unitManager.AllFood[options.TargetKey];
		else {
			FungiLogger.LogGlobalWarning("_spawnLeech: Leechtarget key not present");
			return default;
		};

		// register is false so the new node and axon are subscribed and announced only after
		// leeching has started below.
		var result = _spawnNew(options, newNodeKey, newAxonKey, false);
		// If _spawnNew failed it returns default with LastSpawnYieldedError still set, so that is
		// handed on.
		if (result.NewNode == null) return default;
		result.NewNode.StartLeechingFrom(leechTarget);
		leechTarget.SetEnergy(options.TargetUnitPureEnergy);

		hasEverSpawnedOrUpgraded = true;

		RegisterNodeInternal(result.NewNode);
		RegisterAxonInternal(result.NewAxon);
		unitManager.RegisterUnit(result.NewNode);
		unitManager.RegisterUnit(result.NewAxon);

		LastSpawnYieldedError = false;

		return result;
	}

	private Axon _spawnMerge(SpawnOptions options, Func<int> newAxonKey) {
		LastSpawnYieldedError = true;

		if (!unitManager.AllNodes.TryGetValue(options.OriginKey, out Node origin)) {
			FungiLogger.LogGlobalWarning("SpawnMerge origin key not found!");
			return null;
		}

		if (!unitManager.AllNodes.TryGetValue(options.TargetKey, out Node target)) {
			FungiLogger.LogGlobalWarning("SpawnMerge target key not found!");
			return null;
		}

		var axon = unitManager.InstantiateAxon(newAxonKey());

		axon.BindToFungi(this);
		axons.Add(axon);

		hasEverSpawnedOrUpgraded = true;

		// merge applies the same transform as a spawn. the same algorihtm.
		if (target.IsLeeching || target.IsLeeched || origin.IsAnchor) {
			axon.SetFrom(target);
			axon.SetTo(origin);
		} else {
			axon.SetTo(target);
			axon.SetFrom(origin);
		}
		
		if (target == null) {
			throw new Exception("Merge target node null");
		}

		if (origin == null) {
			throw new Exception("Merge origin node null");
		}
		
		origin.AddAxon(axon);
		target.AddAxon(axon);
		
		// automatically kill things that line up with anchors
		// this includes crossings induced by anchors and killing the axon that lies across an anchor node
		unitManager.KillAnchorCrossings(axon, Key);
		
		// now kill axons that cross each other
		unitManager.KillAllCrossings(options.EngagedPowerupKey, axon);

		// Energy is set after the crossing kills, so the final values are not altered by them.
		origin.SetEnergy(options.OriginPureEnergy - options.TotalPureEnergy);
		target.SetEnergy(options.TargetUnitPureEnergy);
		
		RegisterAxonInternal(axon);
		unitManager.RegisterUnit(axon);

		if (DoSoundHooks)
			AxonAppears?.Invoke(axon);

		LastSpawnYieldedError = false;

		return axon;
	}

    private void _grabPU(SpawnOptions options) {
        LastSpawnYieldedError = true;

        if (!unitManager.AllPowerups.TryGetValue(options.TargetKey, out Powerup pu)) {
            FungiLogger.LogGlobalWarning("Grab PU target not found");
            return;
        }
        if (!unitManager.AllNodes.TryGetValue(options.OriginKey, out _)) {
            FungiLogger.LogGlobalWarning("Grab PU origin not found");
            return;
        }

        // Looked up again by key because the TryGetValue above discards its result.
        pu.Grab(unitManager.AllNodes[options.OriginKey]);
        GrabbedPU?.Invoke(pu);

        LastSpawnYieldedError = false;
    }

    #endregion

    #region Subscription and unsubscription

    // Note: when the node is freed, it will automatically unsubscribe everything
    // -> it removes all subscribers, not only the ones that were added here
    // -> no need to explicitly disconnect all the node and axon subscribers
    // Any alteration is made in the lists in the unitmanager if the fungi also has access to those.

    /// <summary>
    /// Assumes the node is valid. Subscribes.
    /// </summary>
    /// <param name="newNode"></param>
    public Node RegisterNodeInternal(Node newNode) {
        newNode.WillReturnToPool += onNodeWillDestroy;
        newNode.OnIsLeechedByNode += onNodeIsLeeched;
        
        NodeDidSpawn?.Invoke(newNode);
        return newNode;
    }

    /// <summary>
    /// Assumes the axon is valid. Subscribes.
    /// </summary>
    public Axon RegisterAxonInternal(Axon axon) {
        axon.WillReturnToPool += onAxonWillDestroy;
        
        AxonDidSpawn?.Invoke(axon);
        return axon;
    }
    
    #endregion
    
    #region Check methods for destroying

    public bool HasSpawnedNodesOrIsLocal {
        get {
            // Controller must be set here, otherwise this throws.
            return nodes.Count > 1 || hasEverSpawnedOrUpgraded || Controller.ControllerType == FungiController.SerializedControllerType.LocalInputController || Controller.ControllerType == FungiController.SerializedControllerType.RemoteClientPlayerController;
        }
    }

	public void MarkAsClaimed() {
		hasEverSpawnedOrUpgraded = true;
		foreach (var node in nodes) {
			node.SharedRenderer?.StopBlinking();
		}
	}

	#endregion
	
    #region Subscriber Callbacks from contained Nodes and Axons

    /// <summary>
    /// Triggers when a node (any node) is freed by the unitmanager, thus dereferenced and returned to the unit pool.
    /// </summary>
    /// <param name="node"></param>
    protected virtual void onNodeWillDestroy(BaseUnit node) {
        if (!(node is Node truenode)) {
            Debug.LogError("onNodeWillDestroy baseunit is not a node!");
            return;
        }

        NodeWillDestroy?.Invoke(truenode);

        // On Fungi level, destroy self after the last child has been destroyed
        nodes.Remove(truenode);
        NodeWasRemovedFromFungi?.Invoke(truenode);

        if (nodes.Count == 0) {
            const float destroyDelay = 1;
            // Removes the component now so IsDestroyed and WillDestroy take effect at once; the
            // GameObject follows one second later.
            Destroy(this);
            Destroy(gameObject, destroyDelay);
        }
    }
    
    protected virtual void onNodeIsLeeched(EnergyUnit leechedUnit, Node leechedBy) {
        var node = leechedUnit as Node;
        if (node != null) {
            NodeIsLeeched?.Invoke(node, leechedBy);
        } else {
            Debug.LogError("onNodeIsLeeched: leechedUnit is not a node");
        }
    }
    
    protected void onAxonWillDestroy(BaseUnit axon) {
        // Unsubscribes itself before removal so a pooled axon reused later does not call back into
        // this fungi.
        axon.WillReturnToPool -= onAxonWillDestroy;
        axons.Remove(axon as Axon);
    }

    #endregion

    #region Serialization

    public void Serialize(BinaryWriter writer) {
        Util.Serialization.WriteColor(Color, writer);
        writer.Write(hasEverSpawnedOrUpgraded);
        // Only the controller key is stored; it is read back into pendingControllerID, not bound
        // to a controller.
        writer.Write(Controller.Key);
        writer.Write(nodes.Count);
        writer.Write(axons.Count);
        foreach (Node node in nodes) {
            writer.Write(node.Key);
            node.Serialize(writer);
        }
        foreach (Axon axon in axons) {
            writer.Write(axon.Key);
            axon.Serialize(writer);
        }
    }

    private int pendingControllerID = -1;
    /// <summary>
    /// Must read fields in exactly the order Serialize writes them: color, flag, controller key,
    /// counts, then keyed nodes and axons.
    /// </summary>
    public void Deserialize(BinaryReader reader) {
        Color = reader.ReadColor();
        hasEverSpawnedOrUpgraded = reader.ReadBoolean();
        pendingControllerID = reader.ReadInt32();
        int nodeCount = reader.ReadInt32();
        int axonCount = reader.ReadInt32();

        for (int i = 0; i < nodeCount; i++) {
            Node newNode = unitManager.InstantiateNode(reader.ReadInt32());
            newNode.BindToFungi(this);
            newNode.Deserialize(reader);
            nodes.Add(newNode);
        }
        for (int i = 0; i < axonCount; i++) {
            Axon newAxon = unitManager.InstantiateAxon(reader.ReadInt32());
            newAxon.BindToFungi(this);
            newAxon.Deserialize(reader);
            axons.Add(newAxon);
        }
    }

    /// <summary>
    /// Links between units can only be resolved once every node and axon exists, so registration
    /// and events wait until this second pass.
    /// </summary>
    public void FinalizeDeserialization(UnitManager unitManager) {
        foreach (Node node in nodes) {
            node.FinalizeDeserialization(unitManager);
        }
        foreach (Axon axon in axons) {
            axon.FinalizeDeserialization(unitManager);
        }

        unitManager.RegisterFungi(this);
        foreach (Node node in nodes) {
            RegisterNodeInternal(node);
            unitManager.RegisterUnit(node);
        }
        foreach (Axon axon in axons) {
            RegisterAxonInternal(axon);
            unitManager.RegisterUnit(axon);
        }
    }

    #endregion
}
