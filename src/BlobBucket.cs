using System;
using System.Collections.Generic;
using Util;
using SuperGrid2D;
using UnityEngine;
using System.Runtime.CompilerServices;

/// <summary>
/// This class contains info for the drawing algorithm
/// </summary>
public partial class BlobBucket {
	/// <summary>
	/// Hard cap on units per bucket; HasRoomFor checks it alongside the manager's energy limit, so
	/// a bucket is full when either is reached.
	/// </summary>
	public const int MaxUnits = 32;
	public readonly int Key;
	public readonly int SplitValue;
	private int lastMass = 0;
	private bool unitsWereAltered = false;

	public int Count {
		get { return units.Count; }
	}

	/// <summary>
	/// The usually minimal shape used for drawing
	/// Might not contain all particles
	/// </summary>
	public IConvex2D ConservativeShape { get; private set; }

	/// <summary>
	/// The shape which is always bigger than the conservative shape. It does contain all particles
	/// </summary>
	public IConvex2D MergeShape { get; private set; }
	public Vector2 ConservativeUl { get; private set; }
	public Vector2 ConservativeBr { get; private set; }
	public Vector2 ContactUl { get; private set; }
	public Vector2 ContactBr { get; private set; }
	public bool ContainsRapid { get; private set; }

	public List<EnergyUnit> units;
	public Vector2 center { get; private set; }
	public Vector2 enlargedHalfSize { get; private set; }

	/// <summary>
	/// A factor that incrementally rises as the units amount increases
	/// It maxxes out after 4 units to 1.8
	/// </summary>
	private float EnlargeFactor {
		// Grows by 0.2 per unit up to maxEnlargeSteps units, e.g. 1 unit gives 1.2 and 4 or more
		// give 1.8.
		get { return 1 + 0.2f * Mathf.Min(units.Count, maxEnlargeSteps); }
	}

	/// <summary>
	/// Mass corresponds to unit energy. Mass is not literal so it's up to the game to interpret what mass mean from coresponding energy 
	/// </summary>
	public int totalMass { get; private set; }

	/// <summary>
	/// Sums raw energy without touching totalMass; CalculateBounds keeps totalMass up to date on
	/// its own.
	/// </summary>
	public int CalculateMass() {
		int totalEnergy = 0;
		foreach (EnergyUnit unit in units) {
			totalEnergy += unit._pureEnergy; //No need to call get energy, since the bucket manager cant merge a rapid food
		}
		return totalEnergy;
	}

	private BlobBucketManager manager;
	public bool IsVisibleInFog { get; private set; }
	private bool _onscreen;

	/// <summary>
	/// Returns whether the bucket was marked as onscreen and clears the mark
	/// </summary>
	/// <returns></returns>
	public bool OnscreenCheck() {
		var onscreen = _onscreen;
		_onscreen = false;
		return onscreen;
	}

	public void MarkAsOnScreen() {
		_onscreen = true;
	}

	public float StarValue {
		get {
			if (units.Count == 0) {
				return 0; //Should not happen
			}
			return units[0].StarValue; //All items have the same starValue
		}
	}
	public int CategoryKey { get; private set; }
	public int FungiKey { get; private set; }

	private readonly System.Func<float, float> squaredRadiusFunction;

	public int GetContainedEnergy() {
		int energy = 0;
		foreach (EnergyUnit unit in units) {
			energy += unit._pureEnergy; //No need to call get energy, since the bucket manager cant merge a rapid food
		}
		return energy;
	}

	public bool HasRoomFor(EnergyUnit unit) {
		// Counts the incoming unit's Energy but the bucket's _pureEnergy, so the two sides of the
		// sum can be measured differently.
		return units.Count < MaxUnits && (GetContainedEnergy() + unit.Energy <= manager.MaxEnergyPerBucket);
	}

	public bool HasRoomFor(BlobBucket bucket) {
		return units.Count + bucket.units.Count <= MaxUnits && (bucket.GetContainedEnergy() + GetContainedEnergy() <= manager.MaxEnergyPerBucket);
	}

	public void AddBucket(BlobBucket bucket) {
		foreach (EnergyUnit unit in bucket.units) {
			// Duplicates are skipped with a warning so a unit is never listed twice in one bucket.
			if (units.Contains(unit)) {
				Debug.LogWarning("Contains");
				continue;
			} else {
				units.Add(unit);
			}
		}

		unitsWereAltered = true;

		bool overflown;
		CalculateBounds(out overflown);
	}

	public void AddUnit(EnergyUnit unit) {
		if (units.Contains(unit)) {
			Debug.LogWarning("Contains");
			return;
		}

		units.Add(unit);

		unitsWereAltered = true;

		bool overflown;
		CalculateBounds(out overflown);
	}

	public bool RemoveUnit(EnergyUnit unit) {
		bool removed = units.Remove(unit);
		// Marked as altered even when nothing was removed, so the next CalculateBounds reports a
		// change.
		unitsWereAltered = true;
		bool overflown;
		CalculateBounds(out overflown);
		return removed;
	}

	public bool IsEmpty {
		get { return units.Count == 0; }
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool CalculateBounds(out bool overflown) {

		// Reset before the empty check so an empty bucket reports zero mass.
		totalMass = 0;
		Vector2 a, b;
		if (units.Count == 0) {
			// An empty bucket collapses to a point at the origin and always reports a change so
			// the manager can drop it.
			ConservativeBr = ConservativeUl = Vector2.zero;
			ConservativeShape = new Point(ConservativeUl);
			MergeShape = new Point(Vector2.zero);
			overflown = false;
			return true;
		}

		float xMin = float.PositiveInfinity, yMin = float.PositiveInfinity;
		float xMax = float.NegativeInfinity, yMax = float.NegativeInfinity;

		ContainsRapid = false;
		foreach (var unit in units) {
			float radius;
			boundsFunction(unit, out a, out b, out radius);
			xMin = a.x < xMin ? a.x : xMin;
			yMin = a.y < yMin ? a.y : yMin;
			xMax = b.x > xMax ? b.x : xMax;
			yMax = b.y > yMax ? b.y : yMax;
			totalMass += unit._pureEnergy;
			if (unit.IsRapid) {
				ContainsRapid = true;
			}
		}

		// Overflow is judged on the recomputed mass, which may exceed the limit after units gain
		// energy.
		overflown = totalMass > manager.MaxEnergyPerBucket;

		// The conservative box is the merge box scaled about its center, so it is larger than
		// MergeShape whenever EnlargeFactor exceeds 1.
		center = new Vector2(0.5f * (xMin + xMax), 0.5f * (yMin + yMax));
		enlargedHalfSize = EnlargeFactor * new Vector2(0.5f * (xMax - xMin), 0.5f * (yMax - yMin));

		ConservativeUl = center - enlargedHalfSize;
		ConservativeBr = center + enlargedHalfSize;

		var conservativeAABB = new AABB(ConservativeUl, ConservativeBr);
		ConservativeAABB = conservativeAABB;
		ConservativeShape = conservativeAABB;
		MergeShape = new AABB(xMin, yMin, xMax, yMax);

		Vector2 centerDrift = (center - lastCenter);

		// Center drift is compared squared, so moving more than 1 unit or a mass change beyond
		// AlterTreshold triggers an update and becomes the new baseline.
		if (centerDrift.sqrMagnitude > 1.0f || Mathf.Abs(totalMass - lastMass) > manager.AlterTreshold) {
			this.lastCenter = center;
			this.lastMass = totalMass;
			return true;
		}
		// Membership changes force one update even when center and mass barely moved; the flag is
		// cleared after reporting.
		if (unitsWereAltered) {
			unitsWereAltered = false;
			return true;
		}

		// With no other change, an overflowing bucket still returns true so the manager can split
		// it.
		return overflown;
	}
	
	/// <summary>
	/// Returns true if position is within the blob's radius
	/// </summary>
	/// <param name="pos"></param>
	/// <returns></returns>
	public bool Sample(Vector2 pos) {
		float value = 0f;
		foreach (EnergyUnit unit in units) {
			// Metaball-style field: each unit adds r² / d², and the small constant keeps a sample
			// on a unit's own center finite. The loop stops early once the sum reaches 1.
			value += squaredRadiusFunction(unit.Energy) / (0.0001f + Util.Math.DistanceSquared(pos, unit.Position));
			if (value >= 1) {
				return true;
			}
		}
		return value >= 1f;
	}

	const float enlargeStep = 4f;
	const int maxEnlargeSteps = 4;

	/// <summary>
	/// Samples the midpoints of the four box edges; if any lies inside the blob, the box is too
	/// small.
	/// </summary>
	public bool IsLargeEnough() {
		if (Sample(new Vector2((ConservativeUl.x + ConservativeBr.x) / 2, ConservativeUl.y))) {
			return false;
		}
		if (Sample(new Vector2(ConservativeBr.x, (ConservativeUl.y + ConservativeBr.y) / 2))) {
			return false;
		}
		if (Sample(new Vector2((ConservativeUl.x + ConservativeBr.x) / 2, ConservativeBr.y))) {
			return false;
		}
		if (Sample(new Vector2(ConservativeUl.x, (ConservativeUl.y + ConservativeBr.y) / 2))) {
			return false;
		}

		return true;
	}
	
	private void Enlarge() {
		// Grows the box by enlargeStep on every side, at most maxEnlargeSteps times, e.g. up to 16
		// units in each direction.
		for (int i = 0; !IsLargeEnough() && i < maxEnlargeSteps; i++) {
			ConservativeUl = new Vector2(ConservativeUl.x - enlargeStep, ConservativeUl.y - enlargeStep);
			ConservativeBr = new Vector2(ConservativeBr.x + enlargeStep, ConservativeBr.y + enlargeStep);
		}
	}
}
