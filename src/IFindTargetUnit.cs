using UnityEngine;

/// <summary>
/// Picks the unit a spawn drag aims at, given the pointer, the origin and the origin's range.
/// </summary>
public interface IFindTargetUnit
{
    EnergyUnit findTargetUnit(Vector2 worldPos, Vector2 originPos, float range);
}
