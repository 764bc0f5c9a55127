using System;
using System.Collections.Generic;
using SuperGrid2D;
using UnityEngine;

/// <summary>
/// Spatial queries over the session's units, through a grid that follows the units as they
/// register, move and return to their pool.
/// </summary>
public class UnitQuery
{
    public const float CellSize = 4f;

    public DynamicGrid2D<int, BaseUnit> unitGrid { get; private set; }

    UnitManager unitManager;
    Session session;

    public static UnitQuery Create(UnitManager unitManager, Session session, float terrainMaxRadius)
    {
        var query = new UnitQuery
        {
            unitManager = unitManager,
            session = session,
            unitGrid = new DynamicGrid2D<int, BaseUnit>(Vector2.zero, terrainMaxRadius, CellSize)
        };
        unitManager.OnAnyUnitDidSpawn += unit => query.unitGrid.Add(unit.Key, unit, unit.GetSmallShape());
        unitManager.OnUnitWillDestroy += unit => query.unitGrid.Remove(unit.Key);
        unitManager.OnPowerupChangedState += powerup => query.unitGrid.Update(powerup.Key, powerup.GetSmallShape());
        return query;
    }

    IEnumerable<BaseUnit> InRange(Vector2 pos, float range)
    {
        return unitGrid.Contact(new Circle(pos, range));
    }

    /// <summary>
    /// A travelling powerup moves every tick without an event, so its place in the grid is brought
    /// up to date before the queries that look for powerups.
    /// </summary>
    void refreshTravellingPowerups()
    {
        foreach (var powerup in unitManager.AllPowerups.Values)
            if (powerup.State == Powerup.PowerupState.Travelling) unitGrid.Update(powerup.Key, powerup.GetSmallShape());
    }

    public IEnumerable<BaseUnit> BaseUnitsInDoubleViewport(Func<BaseUnit, bool> predicate)
    {
        refreshTravellingPowerups();
        return unitGrid.ContactWhich(ViewportController.Instance.DoubleRect, unit => predicate(unit));
    }

    /// <summary>
    /// Energy and count of the fungi not played by an AI, and the count of those that are.
    /// </summary>
    public void GetNonAiFungiEnergyValues(out int fungiEnergy, out int popSize, out int spawnedAIPlayers)
    {
        fungiEnergy = popSize = spawnedAIPlayers = 0;
        foreach (var fungi in unitManager.AllFungi.Values)
        {
            if (fungi.IsControlledByAi)
            {
                spawnedAIPlayers++;
                continue;
            }
            popSize++;
            fungiEnergy += fungi.GetCalculatedEnergy();
        }
    }

    public int FreeFoodEnergyInRange(Vector2 pos, float range)
    {
        int energy = 0;
        foreach (var unit in InRange(pos, range))
            if (unit.UnitType == BaseUnit.UnitTypes.Food && !unit.IsLeeched) energy += unit.Energy;
        return energy;
    }

    /// <summary>
    /// The given share of all nodes, largest energy first; 0.1 of 25 nodes gives the 3 largest.
    /// </summary>
    public List<Node> GetLargestNodes(float share)
    {
        var nodes = new List<Node>(unitManager.AllNodes.Values);
        nodes.Sort();
        int count = Mathf.CeilToInt(share * nodes.Count);
        return nodes.GetRange(0, Mathf.Min(count, nodes.Count));
    }

    public List<Food> FoodInRange(Vector2 pos, float range)
    {
        var food = new List<Food>();
        foreach (var unit in InRange(pos, range))
            if (unit.UnitType == BaseUnit.UnitTypes.Food) food.Add(unit as Food);
        return food;
    }

    public EnergyUnit ClosestSelectableUnit(Vector2 pos, float range)
    {
        float distance;
        return Closest(pos, range, unit => unit is EnergyUnit, out distance) as EnergyUnit;
    }

    /// <summary>
    /// With no unit in range, the distance given back is the range itself.
    /// </summary>
    public BaseUnit ClosestUnit(Vector2 pos, float range, out float distance)
    {
        return Closest(pos, range, unit => true, out distance);
    }

    BaseUnit Closest(Vector2 pos, float range, Predicate<BaseUnit> predicate, out float distance)
    {
        refreshTravellingPowerups();
        BaseUnit closest = null;
        float closestSq = range * range;
        foreach (var unit in unitGrid.ContactWhich(new Circle(pos, range), predicate))
        {
            float sq = unit.GetSmallShape().DistanceSquared(pos);
            if (closest == null || sq < closestSq)
            {
                closest = unit;
                closestSq = sq;
            }
        }
        distance = Mathf.Sqrt(closestSq);
        return closest;
    }

    public int AllEnergyInRange(Vector2 pos, float range)
    {
        int energy = 0;
        foreach (var unit in InRange(pos, range))
            energy += unit.Energy;
        return energy;
    }

    public int FoodEnergyInRange(Vector2 pos, float range)
    {
        int energy = 0;
        foreach (var food in FoodInRange(pos, range))
            energy += food.Energy;
        return energy;
    }

    /// <summary>
    /// Node energy in range, each node counting at most 3000.
    /// </summary>
    public int CappedNodesEnergyInRange3000(Vector2 pos, float range)
    {
        int energy = 0;
        foreach (var unit in InRange(pos, range))
            if (unit.UnitType == BaseUnit.UnitTypes.Node) energy += Mathf.Min(3000, unit.Energy);
        return energy;
    }

    /// <summary>
    /// Keys of the fungi's own anchor axons that the segment crosses; withDisappearing adds the
    /// axons that would go with them (see AnchorUtil.GetDisappearing).
    /// </summary>
    public HashSet<int> GetOwnedAnchorCrossings(Vector2 a, Vector2 b, int fungiKey, bool withDisappearing)
    {
        var crossed = new HashSet<int>();
        foreach (var axon in Crossings(a, b))
            if (IsOwnedAnchor(axon, fungiKey)) crossed.Add(axon.Key);
        if (!withDisappearing) return crossed;

        var result = new HashSet<int>(crossed);
        foreach (var key in crossed)
        {
            var axon = unitManager.AllAxons[key];
            AnchorUtil.GetDisappearing(axon.From, result, crossed);
            AnchorUtil.GetDisappearing(axon.To, result, crossed);
        }
        return result;
    }

    public HashSet<int> GetAllCrossings(Vector2 a, Vector2 b)
    {
        var keys = new HashSet<int>();
        foreach (var axon in Crossings(a, b))
            keys.Add(axon.Key);
        return keys;
    }

    /// <summary>
    /// True when the segment crosses an axon other than the fungi's own anchor axons, which a
    /// spawn cuts instead.
    /// </summary>
    public bool AxonIntersection(Vector2 a, Vector2 b, int fungiKey)
    {
        foreach (var axon in Crossings(a, b))
            if (!IsOwnedAnchor(axon, fungiKey)) return true;
        return false;
    }

    static bool IsOwnedAnchor(Axon axon, int fungiKey)
    {
        return axon.IsAnchor && axon.Fungi != null && axon.Fungi.Key == fungiKey;
    }

    /// <summary>
    /// Axons whose segment properly crosses a-b; touching at an end, as axons sharing a node do,
    /// is no crossing.
    /// </summary>
    IEnumerable<Axon> Crossings(Vector2 a, Vector2 b)
    {
        foreach (var unit in unitGrid.Contact(new Line(a, b)))
        {
            var axon = unit as Axon;
            if (axon == null || !axon.IsLinked) continue;
            Vector2 c = axon.From.Position, d = axon.To.Position;
            if (Side(a, b, c) * Side(a, b, d) < 0 && Side(c, d, a) * Side(c, d, b) < 0)
                yield return axon;
        }
    }

    static float Side(Vector2 o, Vector2 p, Vector2 q)
    {
        return (p.x - o.x) * (q.y - o.y) - (p.y - o.y) * (q.x - o.x);
    }

    public bool IsCoreInRange(Vector2 pos, float range)
    {
        foreach (var unit in InRange(pos, range))
            if (unit.UnitType == BaseUnit.UnitTypes.Node || unit.UnitType == BaseUnit.UnitTypes.Food) return true;
        return false;
    }

    public List<Node> NonAnchorNodesInRange(Vector2 pos, float range, Func<Node, bool> predicate)
    {
        var nodes = new List<Node>();
        foreach (var unit in InRange(pos, range))
        {
            var node = unit as Node;
            if (node != null && !node.IsAnchor && predicate(node)) nodes.Add(node);
        }
        return nodes;
    }

    /// <summary>
    /// A free spot on the terrain near pos, off any core, for a powerup that has nowhere to go.
    /// </summary>
    public Vector2 ScatterPowerupPosition(Vector2 pos)
    {
        return session.Terrain.TerrainData.ConditionalRandomPosition(pos, 3f, 10, p => !IsCoreInRange(p, 1f));
    }

    /// <summary>
    /// Food and other fungi's nodes in range that nothing leeches yet, nearest first.
    /// </summary>
    public List<EnergyUnit> LeechableInRange(int fungiKey, Vector2 pos, float range)
    {
        var units = new List<EnergyUnit>();
        foreach (var unit in InRange(pos, range))
        {
            if (unit.IsLeeched) continue;
            var node = unit as Node;
            if (unit is Food || (node != null && !node.IsAnchor && node.Fungi.Key != fungiKey))
                units.Add(unit as EnergyUnit);
        }
        units.Sort((x, y) => Util.Math.DistanceSquared(pos, x.Position).CompareTo(Util.Math.DistanceSquared(pos, y.Position)));
        return units;
    }
}
