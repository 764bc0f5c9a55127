/*
 * Turns DistributorOptions plus the session's current fungi count into the distributor's targets
 * and random sizes. Every property is recomputed on each read, so targets follow fungi joining and
 * leaving.
 */
using UnityEngine;

public class DistributorQuery
{
    private Session session;

    public Distributor.DistributorOptions Options { get; protected set; }

    public DistributorQuery(Session session)
    {
        this.session = session;
        Options = new Distributor.DistributorOptions();
    }

    public DistributorQuery(Session session, Distributor.DistributorOptions options)
    {
        this.session = session;
        Options = options;
    }

    public virtual int MaxClusterSize => Options.maxClusterSize;
    public virtual float ClusterRange => Options.clusterRange;
    public virtual int SpawnBoost => Options.approxSpawnBoost;
    public virtual int MinFoodSize => Options.minFoodSize;
    public int MaxFoodSize => Options.maxFoodSize;
    public int MinTriangleSize => Options.minTriangleSize;
    public int MaxTriangleSize => Options.maxTriangleSize;
    public float SmallSizeBias => Options.smallSizeBias;
    /// <summary>
    /// The fungi count is floored at 1, so an empty session still has a target. For example, 3
    /// fungi at 10000 each give 30000, and 0 fungi give 10000.
    /// </summary>
    public int ApproxTargetEnergy => Options.targetEnergyPerFungi * Mathf.Max(1, session.UnitManager.AllFungi.Count);
    /// <summary>
    /// The result is floored to a whole number but never drops below 1. For example, 0.2 per fungi
    /// with 3 fungi gives floor(0.6) = 0, which is raised to 1.
    /// </summary>
    public int TargetTriangleCount => Mathf.Max(1, Mathf.FloorToInt(Options.targetTrianglesPerFungi * Mathf.Max(1, session.UnitManager.AllFungi.Count)));
    public int TargetPowerupCount => Mathf.Max(1, Mathf.FloorToInt(Options.powerupsPerPlayer * Mathf.Max(1, session.UnitManager.AllFungi.Count)));
    public Powerups.PowerupTypes RandomPowerupType => Powerups.RandomPowerupType(Options.powerupDistribution);
    /// <summary>
    /// Raising Random.value to SmallSizeBias skews sizes low. With bias 2, a value of 0.5 becomes
    /// 0.25, so 500 + 0.25 × 7000 = 2250. This uses the virtual MinFoodSize, so overrides change
    /// the range.
    /// </summary>
    public int RandomSize => Mathf.FloorToInt(MinFoodSize + Mathf.Pow(Random.value, SmallSizeBias) * (MaxFoodSize - MinFoodSize));

    public int RandomTriangleSize => Mathf.FloorToInt(MinTriangleSize + Mathf.Pow(Random.value, SmallSizeBias) * (MaxTriangleSize - MinTriangleSize));
}
