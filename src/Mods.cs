/*
 * Wraps a mod options message and exposes its values to gameplay code, along with formulas built
 * on them: node and food radius from energy, axon reach per range-upgrade level, and the energy
 * cost of normal and long axon travel including range upgrades. Most members are thin getters over
 * the message; the rest combine several of its fields. Session builds one through CreateMods and
 * swaps it with ReplaceMods.
 */
using UnityEngine;

public class Mods
{
    protected Network.Commands.ModOptionsMsg serverOptions;

    public Mods(Network.Commands.ModOptionsMsg options)
    {
        serverOptions = options;
    }

    public int TravelUnitsPerUnit { get { return serverOptions.TravelUnitsPerUnit; } }
    
    public int PowerupTravelSpeed { get { return serverOptions.PowerupTravelSpeed; } }

    public virtual bool NoPhysics { get { return false; } }

    public float NodeEnergyToScaleRatio { get { return serverOptions.NodeEnergyToScaleRatio; } }
    public float FoodEnergyToScaleRatio { get { return serverOptions.FoodEnergyToScaleRatio; } }
    /// <summary>
    /// Energy times the ratio is treated as a circle's area and the radius is sqrt(area / π);
    /// energy 100 with ratio 0.5 gives area 50 and a radius of about 3.99. The Squared variants
    /// skip the root so callers can compare against squared distances.
    /// </summary>
    public float NodeEnergyToRadius(float e) { return Mathf.Sqrt((e * NodeEnergyToScaleRatio) / Mathf.PI); }
    public float FoodEnergyToRadius(float e) { return Mathf.Sqrt(e * FoodEnergyToScaleRatio / Mathf.PI); }
    public float NodeEnergyToRadiusSquared(float e) { return (e * NodeEnergyToScaleRatio) / Mathf.PI; }
    public float FoodEnergyToRadiusSquared(float e) { return e * FoodEnergyToScaleRatio / Mathf.PI; }

    public int MaxNodeEnergy { get { return serverOptions.MaxNodeEnergy; } }
    public int BulkPowerupMass { get { return serverOptions.BulkPowerupMass; } }
    public float TakeOverFactor { get { return serverOptions.TakeOverFactor; } }
    public float Omit { get { return serverOptions.Omit; } }
    public bool Burst { get { return serverOptions.Burst; } }
    public bool Anchor { get { return serverOptions.Anchor; } }
    public string PresetName { get { return serverOptions.ServerPresetName; } }
    public Network.Commands.ModOptionsMsg OptionsMessage { get { return serverOptions; } }

    public int DieOffEnergy { get { return serverOptions.DieOffEnergy; } }

    public int UnderEnergyTransferRate { get { return serverOptions.UnderEnergyTransferRate; } }

    /// <summary>
    /// Triangles only count as on when fog is also on.
    /// </summary>
    public bool Triangles { get { return serverOptions.Triangles && serverOptions.Fog; } }

    public bool HasPowerups { get { return serverOptions.HasPowerups; } }
    public bool Fog { get { return serverOptions.Fog; } }

    /// <summary>
    /// A Haste powerup leeches at a rate scaled from the energy it leeches from, through BurstRate;
    /// any other type uses the fixed LeechRate option. TransferRate follows the same rule using the
    /// powerup's own energy.
    /// </summary>
    public int LeechRate(IEngagedPowerup engagedPowerup)
    {
        if (engagedPowerup.EngagedPowerupType == Powerups.PowerupTypes.Haste)
            return BurstRate(engagedPowerup.LeechingFromEnergy);

        return serverOptions.LeechRate;
    }

    public int TransferRate(IEngagedPowerup engagedPowerup)
    {
        if (engagedPowerup.EngagedPowerupType == Powerups.PowerupTypes.Haste)
            return BurstRate(engagedPowerup.Energy);

        return serverOptions.TransferRate;
    }

    /// <summary>
    /// Floors energy times BurstFactor but never returns less than MinBurstRate: energy 200 with
    /// factor 0.1 gives 20, which a MinBurstRate of 25 lifts to 25.
    /// </summary>
    public int BurstRate(int burstFromEnergy)
    {
        return Mathf.Max(serverOptions.MinBurstRate, Mathf.FloorToInt(burstFromEnergy * serverOptions.BurstFactor));
    }
    public int PowerupBurstTravelSpeed(int burstFromEnergy, int fromTravelLength)
    {
        // The travel length is scaled by BurstFactor, floored, and raised to at least 1 so the
        // speed cannot reach zero.
        return Mathf.Max(1, Mathf.FloorToInt(fromTravelLength * serverOptions.BurstFactor));
    }

    public float AxonLength() { return serverOptions.AxonLength; }
    /// <summary>
    /// Reach grows linearly: the base AxonLength plus one RangeUpgradeLengthIncrement per
    /// zero-based level, so level 0 is the base length.
    /// </summary>
    public float AxonLength(int zeroBasedRangeLevel) { return serverOptions.AxonLength + zeroBasedRangeLevel * serverOptions.RangeUpgradeLengthIncrement; }

    /// <summary>
    /// Smallest level whose reach covers the distance: with AxonLength 10 and increment 2, distance
    /// 15 needs ceil(2.5) = 3, and AxonLength(3) = 16. Distances within the base length give 0.
    /// </summary>
    public int RangeLevelRequiredForDistance(float distance) { return Mathf.CeilToInt(Mathf.Max(0, distance - serverOptions.AxonLength) / serverOptions.RangeUpgradeLengthIncrement); }

    public float UpdateTime { get { return serverOptions.UpdateTime; } }

    public int SpawnEnergy { get { return serverOptions.SpawnEnergy; } }
    /// <summary>
    /// Falls back to SpawnEnergy unless the rewarded amount is strictly larger, so a rewarded spawn
    /// never grants less than a normal one.
    /// </summary>
    public int RewardedSpawnEnergy { get { return RewardedSpawnAllowed ? serverOptions.RewardedSpawnEnergy : serverOptions.SpawnEnergy; } }
    public bool RewardedSpawnAllowed { get { return serverOptions.RewardedSpawnEnergy > serverOptions.SpawnEnergy; } }
    public int NewNodeEnergy { get { return serverOptions.NewNodeEnergy; } }
    public int AxonCost { get { return serverOptions.AxonCost; } }
    public int LongAxonCost { get { return serverOptions.AxonSquaredCost; } }
    public int RangeUpgradeCost(int currentLevel)
    { 
        // Cost doubles per level: with RangeUpgradeCost 5, upgrading from level 0 costs 5, from 1
        // costs 10, from 2 costs 20.
        return serverOptions.RangeUpgradeCost * Mathf.FloorToInt(Mathf.Pow(2, currentLevel));
    }
    public int RangeUpgradeMaxLevel { get { return serverOptions.RangeUpgradeMaxLevelZeroBased; } }
    public float RangeUpgradeLengthIncrement { get { return serverOptions.RangeUpgradeLengthIncrement; } }
    /// <summary>
    /// Reach at the top zero-based upgrade level, the longest AxonLength any level gives.
    /// </summary>
    public float MaxRangeEver { get { return AxonLength(RangeUpgradeMaxLevel); } }

    public int MaxEnergyDensity { get { return serverOptions.MaxEnergyDensity; } }
    public bool AllowDetach { get { return serverOptions.AllowDetach; } }

    public bool Chat { get { return serverOptions.Chat; } }
    public bool LeechNotifications { get { return serverOptions.LeechNotifications; } }

    /// <summary>
    /// Returns the energy required to get <paramref name="distance"/> using normal axon travel.
    /// </summary>
    public int DistanceToEnergy(float distance, int rangeLevel)
    {
        if (distance < 0)
            return 0;

        // Linear in distance and floored: AxonCost 3 over 4.5 units gives 13.
        return Mathf.FloorToInt(AxonCost * distance);
    }

    /// <summary>
    /// Same as <see cref="DistanceToEnergy"/>, but for the 'Long travel distance'
    /// </summary>
    public int LongDistanceToEnergy(float distance, int rangeLevel)
    {
        if (distance < 0)
            return 0;

        // Only the stretch beyond the node's reach costs energy, and quadratically: base length 10
        // at level 0, distance 13 and LongAxonCost 2 give 2 × 3 × 3 = 18; any distance within
        // reach costs 0.
        float diff = Mathf.Max(0, distance - AxonLength(rangeLevel));
        return Mathf.FloorToInt(LongAxonCost * diff * diff);
    }

    /// <summary>
    /// Opposite of <see cref="DistanceToEnergy"/>.
    /// Returns the travel distance given <paramref name="energy"/>, using normal axon travel
    /// </summary>
    public float EnergyToDistance(int energy, int nodeRangeLevel)
    {
        // Energy divided by AxonCost, clamped to the node's reach: energy 13 at cost 3 gives about
        // 4.33, and extra energy buys no distance past AxonLength(nodeRangeLevel).
        float distance = (float)energy / AxonCost;

        return Mathf.Clamp(distance, 0, AxonLength(nodeRangeLevel));
    }

    /// <summary>
    /// Opposite of <see cref="LongDistanceToEnergy"/>.
    /// Returns the travel distance given <paramref name="energy"/>, using long distance axon travel
    /// </summary>
    public float EnergyToLongDistance(int energy, int nodeRangeLevel)
    {
        // Inverts the quadratic: energy 18 at LongAxonCost 2 gives sqrt(9) = 3 beyond the reach,
        // so with base length 10 the result is 13, matching the LongDistanceToEnergy example.
        float diff = Mathf.Sqrt((float)energy / LongAxonCost);

        return AxonLength(nodeRangeLevel) + diff;
    }

    /// <summary>
    /// Returns the total cost of launching a axon to <paramref name="distance"/>,
    /// assuming the range level of the node is <paramref name="currentRangeLevel"/>.
    /// </summary>
    public int TotalCostForDistance(float distance, int currentRangeLevel)
    {
        // If the node already has the needed level, only travel energy is charged; otherwise each
        // upgrade from currentRangeLevel up to requiredLevel − 1 is added. With RangeUpgradeCost
        // 5, going from level 0 to required level 2 adds 5 + 10 = 15 before the travel energy.
        int requiredLevel = RangeLevelRequiredForDistance(distance);
        if (requiredLevel <= currentRangeLevel)
            return DistanceToEnergy(distance, currentRangeLevel);

        int rangeUpgradeCost = 0;
        for (int levelIndex = currentRangeLevel; levelIndex < requiredLevel; ++levelIndex)
        {
            rangeUpgradeCost += RangeUpgradeCost(levelIndex);
        }

        return rangeUpgradeCost + DistanceToEnergy(distance, requiredLevel);
    }
}
