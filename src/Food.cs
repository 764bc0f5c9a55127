/*
 * Food is energy that is never full, is destroyed when out of bounds unless leeched, and gets a
 * radius from its energy.
 */
using UnityEngine;
using Util;

public class Food : EnergyUnit
{
    private void Awake()
    {
        SharedRenderer = GetComponent<FoodCoreRenderer>();
    }

    public virtual bool IsTriangle => false;
    
    public override bool IsFull => false;
    public override UnitTypes UnitType => UnitTypes.Food;

    public override int CategoryKey => -1;

    public override void OnOutOfBounds()
    {
        if(!IsLeeched)
            SmoothDestroy();
    }
    
    /// <summary>
    /// The energy-based radius is held between 0.5 and 1.
    /// </summary>
    public override float CoreRadius => Mathf.Clamp(mods.FoodEnergyToRadius(_pureEnergy), 0.5f, 1f);

    public override string UnitName => string.Empty;

    public override bool IsBurstingAndTransporting => false;
}
