/*
 * A per-session Unity component that hands out integer unit keys, creates units (mostly taken from
 * pools), keeps them in per-type dictionaries and raises events as units spawn, change and leave.
 * A spawn runs Spawn*, then Instantiate* (a pool Get, and for triangles, food and nodes an entry
 * in UnregisteredEnergyUnits), then sets state directly or through Deserialize, then RegisterUnit.
 * RegisterUnit hooks WillReturnToPool so that onUnitWillDestroy later removes the unit again. When
 * the session is destroyed this object destroys itself, raises WillDestroy and returns every pool.
 * The sync handlers and Sync are empty virtual hooks for subclasses.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using static Network.Commands;
using Network;

public class UnitManager : MonoBehaviour, IUnitEvents
{
	// index is the key, should never be resued
	public System.Action<UnitManager> WillDestroy;
	/// <summary>
	/// Each dictionary is keyed by unit Key. RegisterUnit puts an Axon, Food, Powerup or Node in
	/// its type dictionary as well as in AllUnits, and onUnitWillDestroy takes it out of both.
	/// </summary>
	public Dictionary<int, Fungi> AllFungi { get; } = new Dictionary<int, Fungi>();
	public Dictionary<int, Food> AllFood { get; } = new Dictionary<int, Food>();
	public Dictionary<int, Powerup> AllPowerups { get; } = new Dictionary<int, Powerup>();
	public Dictionary<int, BaseUnit> AllUnits { get; } = new Dictionary<int, BaseUnit>();
	public Dictionary<int, Node> AllNodes { get; } = new Dictionary<int, Node>(); 
	public Dictionary<int, Axon> AllAxons { get; } = new Dictionary<int, Axon>();
	/// <summary>
	/// Holds triangles, food and nodes from their Instantiate call until RegisterUnit removes them,
	/// so GetUnregisteredEnergyUnit can find a unit before it is registered.
	/// </summary>
	public Dictionary<int, EnergyUnit> UnregisteredEnergyUnits { get; } = new Dictionary<int, EnergyUnit>();

	int _newKeyCounter = 0;
	/// <summary>
	/// Post-increment, so each read has a side effect: with the counter at 5 this returns 5 and
	/// leaves 6.
	/// </summary>
	public int NewKey => _newKeyCounter++;
	public UnitQuery Query { get; protected set; }
	public BlobBucketManager Buckets { get; protected set; }

	/// <summary>
	/// Only ever raises the counter, to one past the largest key in AllUnits. With keys {3, 9} and
	/// counter 4 it becomes 10. An empty AllUnits leaves it unchanged, and AllFungi keys are not
	/// considered.
	/// </summary>
	public void SetSafeNewKey()
	{
		foreach (var key in AllUnits.Keys)
		{
			_newKeyCounter = Mathf.Max(_newKeyCounter, key + 1);
		}
	}

	/// <summary>
	/// After this, NewKey counts from 0 again, and RegisterUnit's Dictionary.Add throws on any key
	/// still held in AllUnits.
	/// </summary>
	public void ResetNewKey()
	{
		_newKeyCounter = 0;
	}

	protected Session session;

	public static UnitManager Create(Session session, float terrainMaxRadius)
	{
		// Init parents this new object under the session, so it is destroyed along with the
		// session's hierarchy.
		var go = new GameObject("UnitManager");
		var unitManager = go.AddComponent<UnitManager>();
		unitManager.Init(session, terrainMaxRadius);
		return unitManager;
	}

	/// <summary>
	/// Guards OnDestroy against running twice, and stops onSessionWillDestroy from destroying an
	/// object already being destroyed.
	/// </summary>
	protected bool isDestroyed;
	protected virtual void OnDestroy()
	{
		if (isDestroyed) return;
		isDestroyed = true;

		// Listeners are told before the pools are emptied, so they can still reach every unit.
		WillDestroy?.Invoke(this);
		ReturnAllToPool();
	}

	void onSessionWillDestroy(Session session)
	{
		if(!isDestroyed) Destroy(gameObject);
	}

	protected virtual void Init(Session session, float terrainMaxRadius)
	{
		this.session = session;
		transform.SetParent(session.transform);
		session.WillDestroy += onSessionWillDestroy;
		Query = UnitQuery.Create(this, session, terrainMaxRadius);
		Buckets = BlobBucketManager.Create(this, session.Mods, terrainMaxRadius);
	}

	/// <summary>
	/// Fungi are not pooled: each call builds a new GameObject under the session. The fungi is not
	/// tracked until RegisterFungi is called.
	/// </summary>
	public virtual Fungi InstantiateFungi(int key)
	{
		var go = new GameObject();
		go.transform.SetParent(session.transform);
		var fungi = go.AddComponent<Fungi>();
		fungi.Key = key;
		go.name = "Fungi" + fungi.Key;

		return fungi;
	}

	public virtual Triangle InstantiateTriangle(int key)
	{
		// Dictionary.Add throws if this key is already waiting in UnregisteredEnergyUnits.
		var triangle = Pool.Pools.TrianglePool.Get(key);
		UnregisteredEnergyUnits.Add(key, triangle);
		triangle.SetMods(session.Mods);
		return triangle;
	}

	public virtual Food InstantiateFood(int key)
	{
		var food = Pool.Pools.FoodPool.Get(key);
		UnregisteredEnergyUnits.Add(key, food);
		food.SetMods(session.Mods);
		return food;
	}

	/// <summary>
	/// Powerups, like axons, are not put in UnregisteredEnergyUnits.
	/// </summary>
	public virtual Powerup InstantiatePowerup(int key)
	{
		var powerup = Pool.Pools.PowerupPool.Get(key);
		powerup.SetMods(session.Mods);
		return powerup;
	}

	public virtual Node InstantiateNode(int key)
	{
		var node = Pool.Pools.NodePool.Get(key);
		node.SetMods(session.Mods);
		UnregisteredEnergyUnits.Add(key, node);
		return node;
	}

	public virtual Axon InstantiateAxon(int key)
	{
		var axon = Pool.Pools.AxonPool.Get(key);
		axon.SetMods(session.Mods);
		return axon;
	}

	public virtual void ReturnAllToPool()
	{
		Pool.Pools.TrianglePool.ReturnAll();
		Pool.Pools.FoodPool.ReturnAll();
		Pool.Pools.NodePool.ReturnAll();
		Pool.Pools.AxonPool.ReturnAll();
		Pool.Pools.PowerupPool.ReturnAll();
		// Fungi are destroyed from a copied list, because AllFungi may change while they are
		// destroyed.
		var fungi = new List<Fungi>(AllFungi.Values);
		for (int i = fungi.Count - 1; i >= 0; i--)
		{
			DestroyImmediate(fungi[i].gameObject);
		}
	}

	#region Updates

	public virtual void InvertAxon(Axon axon)
	{
		// The lookup goes by key, so only the registered instance with that key acts. An axon
		// whose key is not registered changes nothing.
		if (AllAxons.ContainsKey(axon.Key)) AllAxons[axon.Key].Invert();
	}

	public virtual void DetachAxon(Axon axon)
	{
		if (AllAxons.ContainsKey(axon.Key)) AllAxons[axon.Key].Detach();
	}

	public virtual bool UpgradeNodeRange(Node node)
	{
		if (!AllNodes.ContainsKey(node.Key)) return false;
		var didUpgrade = AllNodes[node.Key].UpgradeRange();
		// The event is raised only when UpgradeRange reports success.
		if (didUpgrade) OnNodeDidUpgrade?.Invoke(node);
		return didUpgrade;
	}


	public bool Burst(Node node, int startEnergy)
	{
		if (!AllNodes.ContainsKey(node.Key)) return false;

		var didBurst = AllNodes[node.Key].Burst(startEnergy);
		if(didBurst) OnBurst?.Invoke(node);
		return didBurst;
	}

	public virtual bool Anchor(Node node, int energyBefore)
	{
		if (!AllNodes.ContainsKey(node.Key)) return false;

		// No event is raised here, unlike Burst and UpgradeNodeRange.
		return AllNodes[node.Key].MakeAnchor(energyBefore); // Sync should handle anchor logic
	}

	#endregion

	#region Spawn Entities, only spawn from this file

	public virtual Food SpawnFood(Vector2 worldPos, int energy)
	{
		// Draws a fresh key. The overload below accepts a key chosen by the caller instead.
		return SpawnFood(worldPos, energy, NewKey);
	}

	public virtual Food SpawnFood(Vector2 worldPos, int energy, int key)
	{
		var food = InstantiateFood(key);
		food.SetMods(session.Mods);
		food.Position = worldPos;
		food.SetEnergy(energy);
		RegisterUnit(food);
		return food;
	}

	public virtual Food SpawnFood(int key, BinaryReader reader)
	{
		var food = InstantiateFood(key);
		food.SetMods(session.Mods);
		// Position and energy come from the reader rather than from arguments.
		food.Deserialize(reader);
		RegisterUnit(food);
		return food;
	}

	public virtual Powerup SpawnPowerup(int key, BinaryReader reader)
	{
		var powerup = InstantiatePowerup(key);
		powerup.SetMods(session.Mods);
		// Callbacks are set before Deserialize, so they are in place however the powerup's state
		// is restored.
		powerup.SetFunctions(Query.ScatterPowerupPosition, OnBulk, OnAutoLeech);
		powerup.Deserialize(reader);
		return powerup;
	}

	public virtual Triangle SpawnTriangle(int key, BinaryReader reader)
	{
		var triangle = InstantiateTriangle(key);
		triangle.SetMods(session.Mods);
		triangle.Deserialize(reader);
		// TriangleCount rises here and falls in onUnitWillDestroy when a Triangle leaves through
		// the Food case.
		TriangleCount++;
		RegisterUnit(triangle);
		return triangle;
	}

	public virtual Triangle SpawnTriangle(Vector2 worldPos, int energy)
	{
		return SpawnTriangle(worldPos, energy, NewKey);
	}

	public virtual Triangle SpawnTriangle(Vector2 worldPos, int energy, int key)
	{
		var triangle = InstantiateTriangle(key);
		triangle.SetMods(session.Mods);
		triangle.Position = worldPos;
		triangle.SetEnergy(energy);
		TriangleCount++;
		RegisterUnit(triangle);
		return triangle;
	}

	public virtual Powerup SpawnPowerup(Vector2 worldPos, Powerups.PowerupTypes powerupType)
	{
		return SpawnPowerup(worldPos, powerupType, NewKey);
	}

	public virtual Powerup SpawnPowerup(Vector2 worldPos, Powerups.PowerupTypes powerupType, int key)
	{
		var powerup = InstantiatePowerup(key);
		powerup.SetMods(session.Mods);
		powerup.SetFunctions(Query.ScatterPowerupPosition, OnBulk, OnAutoLeech);
		powerup.Position = worldPos;
		powerup.SetPowerupType(powerupType);
		RegisterUnit(powerup);
		return powerup;
	}

	#endregion

	public int TriangleCount { get; private set; }
	/// <summary>
	/// Lazy: AllFungi is filtered again on each enumeration. Changing AllFungi while enumerating
	/// throws InvalidOperationException.
	/// </summary>
	public IEnumerable<Fungi> NonAiFungi
	{
		get
		{
			foreach (var fungus in AllFungi.Values)
			{
				if(!fungus.IsControlledByAi) yield return fungus;
			}
		}
	}

	/// <summary>
	/// Searches unregistered units first, then food, then nodes, and returns null when the key is
	/// in none of them.
	/// </summary>
	public EnergyUnit GetUnregisteredEnergyUnit(int key)
	{
		if (UnregisteredEnergyUnits.TryGetValue(key, out EnergyUnit unit)) return unit;
		if (AllFood.TryGetValue(key, out Food food)) return food;
		if (AllNodes.TryGetValue(key, out Node node)) return node;
		return null;
	}

	public void ClearUnregisteredUnits()
	{
		UnregisteredEnergyUnits.Clear();
	}

	/// <summary>
	/// Sums node and food energy. For nodes of 100 and 5 and food of 10 the result is 115.
	/// </summary>
	public int CalculateTotalEnergy()
	{
		var energy = 0;
		foreach (var node in AllNodes.Values)
		{
			energy += node.Energy;
		}
		foreach (var food in AllFood.Values)
		{
			energy += food.Energy;
		}
		return energy;
	}

	public int CalculateWeightedEnergy()
	{
		var energy = 0;
		foreach(var node in AllNodes.Values)
		{
			// Each node's share is truncated on its own. With the same units, 100 gives 91 and 5
			// gives 4 (4.55 truncated), plus 10 food, for 105.
			energy += (int)(0.91f * node.Energy);
		}
		foreach (var food in AllFood.Values)
		{
			energy += food.Energy;
		}
		return energy;
	}

	public int CalculateFoodEnergy()
	{
		var energy = 0;
		foreach (var food in AllFood.Values)
		{
			energy += food.Energy;
		}
		return energy;
	}

	public int CalculateNodeEnergy()
	{
		var energy = 0;
        foreach (var node in AllNodes.Values)
        {
            energy += node.Energy;
        }
        return energy;
	}

	public void KillAnchorCrossings(Axon axon, int fungiKey)
	{
		// Finds anchor crossings owned by fungiKey along the axon's From-To segment. Keys that are
		// no longer in AllAxons are skipped.
		var anchorCrossingsKeys = Query.GetOwnedAnchorCrossings(axon.From.Position, axon.To.Position, fungiKey, false);
		foreach (var key in anchorCrossingsKeys)
		{
			if (AllAxons.TryGetValue(key, out Axon crossingAxon)) crossingAxon.SmoothDestroy();
		}
	}

	public void KillAllCrossings(int powerupKey, Axon axon)
	{
		// A negative key means no powerup was used, so no axons are cut.
		if (powerupKey < 0) return;
		// Only a registered powerup of type Cut goes on to cut every axon crossing the segment,
		// whoever owns it.
		if (!AllPowerups.TryGetValue(powerupKey, out Powerup powerup)) return;
		if (powerup.PowerupType != Powerups.PowerupTypes.Cut) return;

		var allCrossingsKeys = Query.GetAllCrossings(axon.From.Position, axon.To.Position);
		foreach (var key in allCrossingsKeys)
		{
			if (AllAxons.TryGetValue(key, out Axon crossingAxon)) crossingAxon.SmoothDestroy();
		}
	}

	#region IUnitEvents

	/// <summary>
	/// OnStart runs and the pool hook is attached before AllUnits.Add, so a duplicate key throws
	/// only after both have happened. Types outside the switch are stored in AllUnits alone, and
	/// each type-specific spawn event fires before OnAnyUnitDidSpawn.
	/// </summary>
	public virtual void RegisterUnit(BaseUnit unit)
	{
		unit.OnStart();
        unit.WillReturnToPool += onUnitWillDestroy;
		AllUnits.Add(unit.Key, unit);
		UnregisteredEnergyUnits.Remove(unit.Key);

		switch (unit.UnitType)
		{
			case BaseUnit.UnitTypes.Axon:
				var axon = (unit as Axon);
				AllAxons.Add(unit.Key, axon);
				OnAxonDidSpawn?.Invoke(axon);
				axon.OnAnchorized += onAnchorized;
				break;
			case BaseUnit.UnitTypes.Food:
				var food = (unit as Food);
				AllFood.Add(unit.Key, food);
				OnFoodDidSpawn?.Invoke(food);
				break;
			case BaseUnit.UnitTypes.Powerup:
				var powerup = unit as Powerup;
				AllPowerups.Add(unit.Key, powerup);
				OnPowerupDidSpawn?.Invoke(powerup);
				powerup.OnStateChange += onPowerupStateChange;
				break;
			case BaseUnit.UnitTypes.Node:
				var node = (unit as Node);
				AllNodes.Add(unit.Key, node);
				OnNodeDidSpawn?.Invoke(node);
				break;
		}

		OnAnyUnitDidSpawn?.Invoke(unit);
	}

	public virtual void RegisterFungi(Fungi fungi)
	{
		// Add throws on a fungi key that is already registered.
		AllFungi.Add(fungi.Key, fungi);
		fungi.WillDestroy += onFungiWillDestroy;
		OnFungiDidSpawn?.Invoke(fungi);
	}
	protected virtual void onUnitWillDestroy(BaseUnit unit)
	{
		// Raised before removal, so listeners can still find the unit in the dictionaries.
		OnUnitWillDestroy?.Invoke(unit);
		switch (unit.UnitType)
		{
			case BaseUnit.UnitTypes.Axon:
				AllAxons.Remove(unit.Key);
				(unit as Axon).OnAnchorized -= onAnchorized;
				break;
			case BaseUnit.UnitTypes.Food:
				AllFood.Remove(unit.Key);
				// Triangles leave through the Food case, which keeps TriangleCount matched with
				// the increments in SpawnTriangle.
				if(unit is Triangle) TriangleCount--;
				break;
			case BaseUnit.UnitTypes.Powerup:
				AllPowerups.Remove(unit.Key);
				break;
			case BaseUnit.UnitTypes.Node:
				AllNodes.Remove(unit.Key);
				break;
		}
		AllUnits.Remove(unit.Key);
	}

	protected virtual void onPowerupStateChange(Powerup powerup)
	{
		OnPowerupChangedState?.Invoke(powerup);
	}

	protected virtual void onAnchorized(BaseUnit unit)
	{
		OnAnchorized?.Invoke(unit);
	}

	protected virtual void onFungiWillDestroy(Fungi fungi)
	{
		OnFungiWillDestroy?.Invoke(fungi);
		AllFungi.Remove(fungi.Key);
	}

	public virtual Powerup EngagePowerup(int key, int nodeKey)
	{
		// A missing powerup is logged as an error and returns null, while a missing node returns
		// null silently.
		if (!AllPowerups.TryGetValue(key, out Powerup powerup))
		{
			Debug.LogError("Engage powerupkey not present: " + key);
			return null;
		}
		// A node that has died or gone back to its pool engages nothing.
		if (!AllNodes.TryGetValue(nodeKey, out Node node)) return null;
		powerup.Engage(node);
		return powerup;
	}

	#region Sync Event

	/// <summary>
	/// The sync message handlers do nothing here. Subclasses override them to apply network
	/// messages.
	/// </summary>
	public virtual void OnBaseUnitDestroy(BaseUnitDestroyMsg msg)
	{

	}

	public virtual void OnSpawnTriangle(SpawnTriangleMsg msg)
	{

	}

	public virtual void OnSpawnFood(SpawnFoodMsg msg)
	{

	}

	public virtual void OnSpawnPowerup(SpawnPowerupMsg msg)
	{

	}

	public virtual void OnPowerupStateChange(PowerupStateChangeMsg msg)
	{

	}

	public virtual void OnRectifyEnergy(RectifyEnergyMsg msg)
	{

	}

	public virtual void OnRectifyMulEnergy(RectifyMulEnergyMsg msg)
	{

	}

	#endregion

	#region Powerup callbacks

	public virtual void OnBulk(Node node)
	{
		// Adds to _pureEnergy rather than to Energy. With _pureEnergy 40 and BulkPowerupMass 10,
		// the node is set to 50.
		node.SetEnergy(node._pureEnergy + session.Mods.BulkPowerupMass);
	}

	public virtual void OnAutoLeech(Powerup from)
	{
		// The search radius is the node's CappedRange scaled by AutoLeechRangeMul, centred on the
		// powerup's current node, for that node's fungi.
		var potentialUnits = Query.LeechableInRange(from.CurrentNode.Fungi.Key, from.CurrentNode.Position, Powerups.AutoLeechRangeMul(from) * from.CurrentNode.CappedRange);

		foreach (var unit in potentialUnits)
		{
			var opts = new SpawnHandle(from.CurrentNode, false, session).Leech(unit as EnergyUnit);
			// Only the first unit whose Leech returns options is requested, so each call makes at
			// most one request. If no unit qualifies, nothing happens.
			if (opts != null)
			{
				from.CurrentNode.Fungi.Controller.RequestSpawnOptions(opts);
				break;
			}
		}
	}

	
	#endregion

	#endregion

	/// <summary>
	/// Empty tick hook for subclasses.
	/// </summary>
	public virtual void Sync(int ticks)
	{

	}

	#region Events

	#region Unit Events
	/// <summary>
	/// Raised from the registration, removal and update methods above, and always after the
	/// dictionaries already hold the new unit. OnUnitWillDestroy and OnFungiWillDestroy are the
	/// exception: they fire before removal.
	/// </summary>
	public System.Action<Fungi> OnFungiWillDestroy;
	public System.Action<Fungi> OnFungiDidSpawn;
	public System.Action<Node> OnNodeDidSpawn;
	public System.Action<Node> OnNodeDidUpgrade;
	public System.Action<Axon> OnAxonDidSpawn;
	public System.Action<Food> OnFoodDidSpawn;
	public System.Action<Powerup> OnPowerupDidSpawn;
	public System.Action<Powerup> OnPowerupChangedState;
	public System.Action<BaseUnit> OnUnitWillDestroy;
	public System.Action<BaseUnit> OnAnyUnitDidSpawn;
	public System.Action<BaseUnit> OnAnchorized;
	public System.Action<Node> OnBurst;
	#endregion
	#endregion
}
