using UnityEngine;

public static class UnitForwarder
{
    /// <summary>
    /// Maps a touched unit to the unit that should receive the input. Returns null for a null unit
    /// or a spawning node.
    /// </summary>
    public static BaseUnit Forward(BaseUnit unit)
    {
        // If the unit is null, do not forward
        if (unit == null) 
        {
            return null;
        }

        // If the unit is a node, forward to the node it is leeching from
        // (or the node itself if it is not leeching)
        if (unit.UnitType == BaseUnit.UnitTypes.Node)
        {
            Node node = unit as Node;
            if (node.IsSpawning) 
            {
                return null;
            }
            else if (node.IsLeeching && node.LeechingFrom.UnitType == BaseUnit.UnitTypes.Node) 
            {
                return node.LeechingFrom;
            }
            else 
            {
                return node;
            }
        }

        // If the unit is a food, forward to the node it is being leeched by
        // (or the food itself if it is not being leeched)
        if (unit.UnitType == BaseUnit.UnitTypes.Food) 
        {
            Food food = unit as Food;
            if (!food.IsLeeched) 
            {
                return unit;
            }
            else 
            {
                // A leeched food forwards to the node leeching it, so the player acts on that node
                // rather than the food.
                return food.LeechedBy;
            }
        }

        // If the unit is a powerup, forward to the axon if travelling
        // or the node if not
        if (unit.UnitType == BaseUnit.UnitTypes.Powerup) 
        {
            Powerup pwrup = unit as Powerup;
            switch (pwrup.State) 
            {
                // Forward to the node after collection if not moving
                case Powerup.PowerupState.Arrived:
                // Arrived and Engaged both forward to the current node; any other state keeps the
                // powerup itself.
                case Powerup.PowerupState.Engaged:
                    return pwrup.CurrentNode;

                // Forward to the axon while travelling to a node
                case Powerup.PowerupState.Travelling:
                    return pwrup.CurrentAxon;

                // Default case is to return the unit itself
                default:
                    return pwrup;
            }
        }

        // The unit was not of a type that has forwarded inputs, so return the unit itself
        return unit;
    }

    /// <summary>
    /// Returns true if the node leeches food directly, or through one intermediate leeching unit.
    /// </summary>
    public static bool IsLeechingOrWillLeechFood(Node node, out Food willLeechFood)
    {
        if (node.IsLeeching)
        {
            if (node.LeechingFrom.UnitType == BaseUnit.UnitTypes.Food)
            {
                willLeechFood = node.LeechingFrom as Food;
                return true;
            }
            else if (node.LeechingFrom.IsLeeching == true)
            {
                // willLeechFood is set before the type check, so it is null whenever the cast
                // fails and the method returns false.
                willLeechFood = node.LeechingFrom.LeechingFrom as Food;
                if (node.LeechingFrom.LeechingFrom.UnitType == BaseUnit.UnitTypes.Food)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                willLeechFood = null;
                return false;
            }
        }

        willLeechFood = null;
        return false;
    }
}
