using System.Collections.Generic;
using Util;
using SuperGrid2D;
using UnityEngine;

public partial class BlobBucketManager : MonoBehaviour {
	public const float UnitMargin = 1f;
	private int splitValueCounter = 0;

	public float NodeEnergyToRadius(float e) {
		return mods.NodeEnergyToRadius(e);
	}

	public float FoodEnergyToRadius(float e) {
		return mods.FoodEnergyToRadius(e);
	}

	public float NodeEnergyToRadiusSquared(float e) {
		return mods.NodeEnergyToRadiusSquared(e);
	}

	public float FoodEnergyToRadiusSquared(float e) {
		return mods.FoodEnergyToRadiusSquared(e);
	}

	public int Count {
		get { return conservativeGrid.Count; }
	}

	/// <summary>
	/// Provides an estimate on how many bucket updates required per tick
	/// More split = faster load, but less quality.
	/// </summary>
	public int split = BlobBucket.MaxUnits;

	/// <summary>
	/// The bigger this value, the less often a group is updated. Default is 100.
	/// Higher values will lead to better performance, but less refresh-rate.
	/// If all nodes are static, it will take some time until the position of the shape is updated.
	/// </summary>
	public int AlterTreshold = 100;

	public int MaxEnergyPerBucket {
		get { return mods.MaxNodeEnergy; }
	}

	public void SetBestGraphicsForCapture() {
		// With split 1 every bucket, older ones too, matches every tick and is recomputed on it.
		split = 1; //Less split = more fidelity
		AlterTreshold = 0; //Update every frame
	}

	/// <summary>
	/// Cycles 1..split, handing each new bucket a tick slot so their recomputation is spread across
	/// ticks.
	/// </summary>
	public int GetSplitValue() {
		splitValueCounter++;
		if (splitValueCounter > split) {
			splitValueCounter = 1;
		}
		return splitValueCounter;
	}

	private int NewBucketKey {
		get {
			return _bucketKeyCounter++;
		}
	}

	private int _bucketKeyCounter = 0;

	public bool PrioritizeOnscreen { get; set; }

	public static BlobBucketManager Create(UnitManager unitManager, Mods mods, float terrainMaxRadius) {
		GameObject obj = new GameObject("BlobBucketManager");
		var manager = obj.AddComponent<BlobBucketManager>();
		manager.Init(unitManager, mods, terrainMaxRadius);
		return manager;
	}

	private void Init(UnitManager unitManager, Mods mods, float terrainMaxRadius) {
		this.unitManager = unitManager;
		this.mods = mods;
		this.terrainMaxRadius = terrainMaxRadius;
		// Two grids index the same buckets by key: one by merge shape for grouping and one by
		// conservative shape for drawing and point queries. Both must be added, updated and
		// removed together.
		mergeGrid = new DynamicGrid2D<int, BlobBucket>(Vector2.zero, terrainMaxRadius, 32);
		conservativeGrid = new DynamicGrid2D<int, BlobBucket>(Vector2.zero, terrainMaxRadius, 64);

		// Subscriptions route every food and node spawn and every unit death through this manager.
		unitManager.WillDestroy += onUnitManagerWillDestroy;
		unitManager.OnFoodDidSpawn += onFoodSpawn;
		unitManager.OnNodeDidSpawn += onNodeSpawn;
		unitManager.OnUnitWillDestroy += onUnitDestroy;
	}

	private Mods mods;
	private UnitManager unitManager;
	private float terrainMaxRadius;

	private void OnDestroy() {
		isDestroyed = true;
	}

	bool isDestroyed = false;

	private void onUnitManagerWillDestroy(UnitManager manager) {
		// Guards against destroying a GameObject that Unity is already tearing down.
		if (!isDestroyed) {
			Destroy(gameObject);
		}
	}

	private void onFoodSpawn(Food food) {
		onEnergyUnitSpawn(food);
	}

	private void onNodeSpawn(Node node) {
		onEnergyUnitSpawn(node);
	}

	/// <summary>
	/// When units die, we ensure they are removed from the grid
	/// </summary>
	/// <param name="unit"></param>
	private void onUnitDestroy(BaseUnit unit) {
		// Axons and powerups are never bucketed, so they are skipped before the cast to
		// EnergyUnit.
		if (unit.UnitType == BaseUnit.UnitTypes.Axon || unit.UnitType == BaseUnit.UnitTypes.Powerup) {
			return;
		}
		bool removed = false;

		EnergyUnit energyUnit = unit as EnergyUnit;
		// The unit's current shape is searched first; if it has moved out of its bucket's merge
		// shape, the full scan below still finds it.
		foreach (BlobBucket bucket in mergeGrid.Contact(SingleUnitShape(energyUnit))) {
			removed |= bucket.RemoveUnit(energyUnit);
		}
		if (!removed) {
			UnityEngine.Debug.LogError("Unit wasnt found in bucket while removing: " + unit.UnitType.ToString() + " key: " + unit.Key);
			foreach (BlobBucket bucket in mergeGrid) {
				removed |= bucket.RemoveUnit(energyUnit);
			}
			if (removed) {
				UnityEngine.Debug.LogError("Unit was removed from another bucket!");
			} else {
				UnityEngine.Debug.LogError("UNIT NOWHERE");
			}
		}
	}

	private void onEnergyUnitSpawn(EnergyUnit unit) {
		//Check if unit would fit in a bucket
		BlobBucket bucket = FindBucketForSingleUnit(unit);
		if (bucket == null) {
			BlobBucket newBucket = new BlobBucket(NewBucketKey, unit, this, terrainMaxRadius);
			mergeGrid.Add(newBucket.Key, newBucket, newBucket.MergeShape);
			conservativeGrid.Add(newBucket.Key, newBucket, newBucket.ConservativeShape);
		} else {
			bucket.AddUnit(unit);
			mergeGrid.Update(bucket.Key, bucket.MergeShape);
			conservativeGrid.Update(bucket.Key, bucket.ConservativeShape);
		}
	}

	/// <summary>
	/// Find a bucket that contains a category of the given unit and is within range
	/// </summary>
	/// <param name="unit"></param>
	/// <returns></returns>
	public BlobBucket FindBucketForSingleUnit(EnergyUnit unit) {
		// Only buckets of the same category with room for the unit qualify, and the first such
		// contact is taken.
		return mergeGrid.FirstContactWhich(SingleUnitShape(unit), b => b.CategoryKey == unit.CategoryKey ? b.HasRoomFor(unit) : false); 
	}

	/// <summary>
	/// Given a bucket, see if it should merge with any other
	/// </summary>
	/// <param name="bucket"></param>
	public void PossiblyMergeBucket(BlobBucket bucket) {
		// A bucket never merges with itself, and merging requires a matching category and combined
		// room.
		BlobBucket other = mergeGrid.FirstContactWhich(bucket.MergeShape, b => b != bucket ? (b.CategoryKey == bucket.CategoryKey ? b.HasRoomFor(bucket) : false) : false);
		if (other != null) {
			other.AddBucket(bucket);
			// The absorbed bucket is removed from both grids before the survivor's shapes are
			// refreshed.
			mergeGrid.Remove(bucket.Key);
			conservativeGrid.Remove(bucket.Key);
			mergeGrid.Update(other.Key, other.MergeShape);
			conservativeGrid.Update(other.Key, other.ConservativeShape);
		}
	}

	int currentSplit = 0;
	int ticks = 0;

	List<BlobBucket> toRemove = new List<BlobBucket>();
	List<BlobBucket> toUpdate = new List<BlobBucket>();
	List<BlobBucket> overflown = new List<BlobBucket>();

	private void FixedUpdate() {

		currentSplit++;
		ticks++;
		// currentSplit cycles 1..split in step with the values from GetSplitValue, so each bucket
		// is recomputed at least once per split ticks and more often when it is onscreen. Split
		// values are compared modulo split, so buckets made before split was lowered still match.
		if (currentSplit > split) {
			currentSplit = 1;
		}


		toRemove.Clear();
		toUpdate.Clear();
		overflown.Clear();

		int bucketsTested = 0;
		int nodesPerBucket = 0;

		// Removals, updates and splits are collected first and applied after the loop, so the grid
		// is not modified while being iterated.
		foreach (BlobBucket bucket in conservativeGrid) {
			if (bucket.IsEmpty) {
				toRemove.Add(bucket);
				continue;
			}

			if (bucket.OnscreenCheck() || bucket.SplitValue % split == currentSplit % split) {
				bool overflow;
				// CalculateBounds also clears the bucket's altered flag, so it runs only for
				// buckets scheduled on this tick.
				if (bucket.CalculateBounds(out overflow)) {
					if (overflow) {
						overflown.Add(bucket);
					} else {
						toUpdate.Add(bucket);
					}
				}
				bucketsTested++;
				nodesPerBucket += bucket.Count;
			}
		}
		foreach (var bucket in toRemove) {
			conservativeGrid.Remove(bucket.Key);
			mergeGrid.Remove(bucket.Key);
		}
		foreach (var bucket in toUpdate) {
			//Possibly merge this bucket
			conservativeGrid.Update(bucket.Key, bucket.ConservativeShape);
			mergeGrid.Update(bucket.Key, bucket.MergeShape);
			PossiblyMergeBucket(bucket);
		}
		foreach (var bucket in overflown) {
			// An overflowing bucket is dissolved and its units are re-inserted one by one, each
			// into a fitting bucket or a new one.
			List<EnergyUnit> units = bucket.units;
			conservativeGrid.Remove(bucket.Key);
			mergeGrid.Remove(bucket.Key);
			foreach (var unit in units) {
				this.onEnergyUnitSpawn(unit);
			}
		}
	}

	public void UnitBounds(EnergyUnit unit, out Vector2 ul, out Vector2 br) {
		// A positive CategoryKey uses the node radius and any other value uses the food radius;
		// the margin pads the box on every side.
		float radius = unit.CategoryKey > 0 ? mods.NodeEnergyToRadius(unit.Energy) : mods.FoodEnergyToRadius(unit.Energy);
		Vector2 tol = new Vector2(radius + UnitMargin, radius + UnitMargin);
		ul = (unit.Position - tol);
		br = (unit.Position + tol);
	}

	public float UnitSize(EnergyUnit unit) {
		return unit.CategoryKey > 0 ? mods.NodeEnergyToRadius(unit.Energy) : mods.FoodEnergyToRadius(unit.Energy);
	}

	public void NodeBounds(EnergyUnit unit, out Vector2 ul, out Vector2 br, out float r) {
		r = mods.NodeEnergyToRadius(unit._pureEnergy);
		Vector2 tol = new Vector2(r + UnitMargin, r + UnitMargin);
		ul = (unit.Position - tol);
		br = (unit.Position + tol);
	}

	public void FoodBounds(EnergyUnit unit, out Vector2 ul, out Vector2 br, out float r) {
		r = mods.FoodEnergyToRadius(unit._pureEnergy);
		Vector2 tol = new Vector2(r + UnitMargin, r + UnitMargin);
		ul = (unit.Position - tol);
		br = (unit.Position + tol);
	}

	public IConvex2D SingleUnitShape(EnergyUnit unit) {
		Vector2 ul, br;
		UnitBounds(unit, out ul, out br);
		return new AABB(ul, br);
	}

	public bool IsOnFungi(Vector2 pos, int excludeFungiKey = -1) {
		// Only buckets with a non-negative category count, optionally excluding one fungus key,
		// and only a bucket whose sample hits returns true.
		foreach (var bucket in conservativeGrid.ContactWhich(new Point(pos), b => b.CategoryKey >= 0 && b.FungiKey != excludeFungiKey)) {
			if (bucket.Sample(pos)) {
				return true;
			}
		}
		return false;
	}

	public bool IsOnAnyBlob(Vector2 pos, int excludeFungiKey = -1) {
		foreach (var bucket in conservativeGrid.Contact(new Point(pos))) {
			if (bucket.Sample(pos)) {
				return true;
			}
		}
		return false;
	}
}
