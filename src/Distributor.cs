/*
 * Keeps the session supplied with food, triangles and powerups, with targets that scale with the
 * number of fungi. Create builds a GameObject parented under the session. The component removes
 * its own handlers when destroyed, and is destroyed itself when the session is. Every UpdateTicks
 * physics ticks, FixedUpdate compares node plus food energy against a target and spawns to close
 * the gap. After StartListeningToSpawns, each fungi spawn first trims surplus food and then seeds
 * up to three rings of food around the new fungi. Settings come from DistributorOptions, read
 * through a DistributorQuery that SetOptions rebuilds.
 */
using Pool;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class Distributor : MonoBehaviour
{
    /// <summary>
    /// Sets both the tick interval between FixedUpdate passes and the attempt limit in
    /// RemoveRandomCluster and RemoveRandomFood.
    /// </summary>
    public const int UpdateTicks = 10;

    protected Session session;
    public DistributorQuery query;
    private bool isDestroyed;

    public static Distributor Create(Session session, DistributorOptions options)
    {
        GameObject go = new GameObject("FoodDistributor");
        Distributor distributor = go.AddComponent<Distributor>();
        distributor.Init(options, session);
        return distributor;
    }

    protected virtual void Init(DistributorOptions options, Session session)
    {
        this.session = session;
        SetOptions(options);
        transform.SetParent(session.transform);
        // This subscription lets the session's teardown destroy this object even though it is only
        // a child of the session.
        session.WillDestroy += onSessionWillDestroy;
    }

    public virtual void StartListeningToSpawns()
    {
        session.UnitManager.OnFungiDidSpawn += onFungiSpawn;
    }

    protected void onSessionWillDestroy(Session session)
    {
        // The flag stops a second Destroy call when Unity has already destroyed this object.
        if (!isDestroyed)
            Destroy(gameObject);
    }
    private void OnDestroy()
    {
        isDestroyed = true;
        if (session != null)
        {
            session.WillDestroy -= onSessionWillDestroy;
            session.UnitManager.OnFungiDidSpawn -= onFungiSpawn;
        }
    }

    protected virtual void FixedUpdate()
    {
        // With UpdateTicks 10, only ticks 0, 10, 20 and so on do work; all other ticks return
        // here.
        if (session.Ticks % UpdateTicks != 0)
            return;

        int nodeEnergy = session.UnitManager.CalculateNodeEnergy();
        int foodEnergy = session.UnitManager.CalculateFoodEnergy();
        int energy = nodeEnergy + foodEnergy;

        int fungiEnergy, popSize, spawnedAIPlayers;
        session.UnitManager.Query.GetNonAiFungiEnergyValues(out fungiEnergy, out popSize, out spawnedAIPlayers);
        // Each difference is clamped at zero before being added to the target. For example,
        // popSize 4, spawnedAIPlayers 1 and fungiEnergy 6 give 3 + max(0, -2) = 3.
        int numNewJoiningPlayers = popSize - spawnedAIPlayers;
        int numNewPlayers = popSize - fungiEnergy;

        int energyToAdd = Mathf.Max(0, numNewJoiningPlayers) + Mathf.Max(0, numNewPlayers);
        int approxTarget = query.ApproxTargetEnergy + energyToAdd;
        // At most one cluster is spawned per pass, and it may overshoot or fall short of the gap.
        // It adds 0 when no cluster center is found, so the target is approached over several
        // passes.
        if (energy < approxTarget)
            energy += SpawnRandomFoodCluster(approxTarget - energy);

        // At most one triangle and one powerup are added per pass, so counts climb toward their
        // targets gradually.
        if (session.Mods.Triangles && session.UnitManager.TriangleCount < query.TargetTriangleCount)
            energy += SpawnRandomTriangle().Energy;

        if (session.Mods.HasPowerups && session.UnitManager.AllPowerups.Count < query.TargetPowerupCount)
            SpawnRandomPowerup();
    }

    private void onFungiSpawn(Fungi fungi)
    {
        // Surplus food is trimmed before the boost is seeded, so a new player does not push total
        // food far past the target.
        RemoveUntilBelow(query.ApproxTargetEnergy);
        // The spawn boost is split over three rings; for example, a SpawnBoost of 3000 gives 1000
        // per cluster.
        int boostPerCluster = Mathf.FloorToInt(query.SpawnBoost / 3f);
        Node centerNode = fungi.GetLargestNode();
        if (centerNode == null)
            return;
        // All three checks run before anything spawns, so food placed for an inner ring never
        // counts toward an outer ring. The thresholds grow with the radius: 1, 2 and 3 times the
        // per-cluster amount within 1, 2 and 3 axon lengths.
        bool needsFood = session.UnitManager.Query.FreeFoodEnergyInRange(centerNode.Position, session.Mods.AxonLength(0)) < boostPerCluster;
        bool needsFood2 = session.UnitManager.Query.FreeFoodEnergyInRange(centerNode.Position, 2 * session.Mods.AxonLength(0)) < 2 * boostPerCluster;
        bool needsFood3 = session.UnitManager.Query.FreeFoodEnergyInRange(centerNode.Position, 3 * session.Mods.AxonLength(0)) < 3 * boostPerCluster;
        Vector2 fungiPosition = centerNode.Position;
        float minDistFromFungi = 5;
        if (needsFood)
            SpawnFoodCluster(session.Terrain.DistancedRandomPosition(
            centerNode.Position, session.Mods.AxonLength(0), fungiPosition, minDistFromFungi), boostPerCluster);

        if (needsFood2)
            SpawnFoodCluster(session.Terrain.DistancedRandomPosition(
            centerNode.Position, 2 * session.Mods.AxonLength(0), fungiPosition, minDistFromFungi), boostPerCluster);

        if (needsFood3)
            SpawnFoodCluster(session.Terrain.DistancedRandomPosition(
            centerNode.Position, 3 * session.Mods.AxonLength(0), fungiPosition, minDistFromFungi), boostPerCluster);
    }

    #region SpawnFood
    private int SpawnRandomFoodCluster(int e)
    {
        Vector2 pos;
        if (session.Terrain.RandomClusterCenterPosition(session.UnitManager.Query.GetLargestNodes(session.Mods.Omit), out pos, session.Mods.MaxEnergyDensity))
            return SpawnFoodCluster(pos, e);
        return 0;
    }

    /// <summary>
    /// Walks the list backward and skips leeched food, so food being leeched inside the range
    /// survives.
    /// </summary>
    public void KillCluster(Vector2 pos)
    {
        List<Food> food = session.UnitManager.Query.FoodInRange(pos, query.ClusterRange);
        for (int i = food.Count - 1; i >= 0; i--)
        {
            if (!food[i].IsLeeched)
                food[i].SmoothDestroy();
        }
    }

    public void RemoveUntilBelow(int target)
    {
        const int tries = 5;
        // Removes at most 5 clusters. Each removal lowers the tracked energy by what was removed,
        // and a removal that returns 0 still uses up one try.
        for (int i = 0, curEnergy = session.UnitManager.CalculateFoodEnergy(); curEnergy > target && i < tries; curEnergy -= RemoveRandomCluster(), i++);
    }

    public int RemoveRandomCluster()
    {
        // Uses UpdateTicks as the attempt count; the first attempt that finds food and no leeched
        // food removes its cluster and ends the call, so one call clears at most one cluster.
        int tries = 0, e = 0;
        while (tries < UpdateTicks && e == 0)
        {
            tries++;
            Vector2 pos = session.Terrain.RandomLotsOfFoodLittleNodesPosition();
            List<Food> food = session.UnitManager.Query.FoodInRange(pos, query.ClusterRange);

            bool containsLeeched = false;
            foreach (Food f in food)
                if (f.IsLeeched)
                {
                    containsLeeched = true;
                    break;
                }

            if (!containsLeeched)
                foreach (Food f in food)
                {
                    e += f.Energy;
                    f.SmoothDestroy();
                }
        }

        return e;
    }

    public int RemoveRandomFood()
    {
        Food f = null;
        int tries = 0;
        // Redraws a random food up to UpdateTicks times while the pick is leeched. If every draw
        // is leeched, the last pick is destroyed anyway.
        do
        {
            tries++;
            // special food calculations multiple times is not affordable
            Dictionary<int, Food> all = session.UnitManager.AllFood;
            int index = Random.Range(0, all.Keys.Count);
            int key = all.Keys.ElementAt(index);
            f = all[key];
        }
        while (tries < UpdateTicks && f != null && f.IsLeeched);

        int energy = f.Energy;
        f.SmoothDestroy();
        return energy;
    }

    private int SpawnFoodCluster(Vector2 clusterPos, int approxMaxClusterSize)
    {
        int e = 0;

        float clusterRange = query.ClusterRange;

        int spawnedClusterTries = 0;
        // Stops once accumulated energy reaches the requested amount or after MaxClusterSize
        // foods, whichever comes first. The last piece can overshoot: a target of 1000 with sizes
        // 800 then 600 yields 1400.
        while (e < approxMaxClusterSize && spawnedClusterTries < query.MaxClusterSize)
        {
            spawnedClusterTries++;

            int size = query.RandomSize;
            e += size;

            session.UnitManager.SpawnFood(session.Terrain.DistancedRandomPosition(clusterPos, clusterRange, 4), size);
        }
        return e;
    }

    private Food SpawnRandomTriangle()
    {
        return session.UnitManager.SpawnTriangle(session.Terrain.DistancedRandomPosition(6), query.RandomTriangleSize);
    }

        private Powerup SpawnRandomPowerup()
    {
        Powerups.PowerupTypes t = query.RandomPowerupType;
        // A None draw spawns nothing and returns null.
        if(t != Powerups.PowerupTypes.None)
            return session.UnitManager.SpawnPowerup(session.Terrain.DistancedRandomPosition(6), t);
        return null;
    }
    #endregion

    public void RemoveAllFood()
    {
        foreach (Food f in session.UnitManager.AllFood.Values)
            f.SmoothDestroy();
    }

    /// <summary>
    /// Replaces the whole query, so the new targets take effect on the next FixedUpdate pass.
    /// </summary>
    public void SetOptions(DistributorOptions options)
    {
        this.query = new DistributorQuery(session, options);
    }

    public DistributorOptions GetOptions()
    {
        return query.Options;
    }

    [System.Serializable]
    public class DistributorOptions
    {
        public int maxClusterSize = 5;
        public float clusterRange = 4;
        public int minFoodSize = 500;
        public int maxFoodSize = 7500;
        public int minTriangleSize = 500;
        public int maxTriangleSize = 5000;
        /// <summary>
        /// Exponent applied to a uniform random value when sizing food and triangles; values above
        /// 1 push sizes toward the minimum.
        /// </summary>
        public float smallSizeBias = 2;
        public float powerupsPerPlayer = GameConstants.DefaultPowerupsPerPlayer;
        public float[] powerupDistribution = Powerups.DefaultDistribution;
        public int targetEnergyPerFungi = GameConstants.DefaultTargetEnergyPerFungi;
        public float targetTrianglesPerFungi = 0.2f;
        public int approxSpawnBoost = GameConstants.DefaultApproxSpawnBoost;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Target per player: " + targetEnergyPerFungi);
            sb.AppendLine($"Size between [{minFoodSize}, {maxFoodSize}]");
            sb.AppendLine("SmallSizeBias: " + smallSizeBias);
            sb.AppendLine("Cluster: " + maxClusterSize);
            return sb.ToString();
        }
    }
}
