using SuperGrid2D;
using UnityEngine;

// The halves of BlobBucket and BlobBucketManager that hold their construction and grids.
public partial class BlobBucket {
	public delegate void BoundsFunction(EnergyUnit unit, out Vector2 ul, out Vector2 br, out float radius);

	/// <summary>
	/// Node or food bounds of a unit, by the bucket's category.
	/// </summary>
	private readonly BoundsFunction boundsFunction;
	private Vector2 lastCenter;

	public AABB ConservativeAABB { get; private set; }

	/// <summary>
	/// A bucket of the unit's category holding that unit alone.
	/// </summary>
	public BlobBucket(int key, EnergyUnit unit, BlobBucketManager manager, float maxRadius) {
		Key = key;
		this.manager = manager;
		SplitValue = manager.GetSplitValue();
		CategoryKey = unit.CategoryKey;
		FungiKey = unit is Node node ? node.Fungi.Key : -1;
		units = new System.Collections.Generic.List<EnergyUnit> { unit };
		bool nodes = CategoryKey > 0;
		boundsFunction = nodes ? (BoundsFunction)manager.NodeBounds : manager.FoodBounds;
		squaredRadiusFunction = nodes ? (System.Func<float, float>)manager.NodeEnergyToRadiusSquared : manager.FoodEnergyToRadiusSquared;
		unitsWereAltered = true;
		CalculateBounds(out _);
	}
}

public partial class BlobBucketManager {
	/// <summary>
	/// Buckets by merge shape, for grouping units.
	/// </summary>
	private DynamicGrid2D<int, BlobBucket> mergeGrid;

	/// <summary>
	/// Buckets by conservative shape, for drawing and point queries.
	/// </summary>
	public DynamicGrid2D<int, BlobBucket> conservativeGrid { get; private set; }
}
