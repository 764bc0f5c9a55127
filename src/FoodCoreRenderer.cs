/*
 * Smooth renderer for a food unit's core, with a fixed depth of 10, one-second spawn and destroy
 * times, no fog reveal, and radius and energy size scaled by the spawn animation. It gives
 * triangle food its own tint and starts or stops the negative balance effect to follow the unit's
 * leeched state. Its fog test uses a circle 1.25 times the food's energy radius, so a radius of 2
 * is tested as 2.5.
 */
using UnityEngine;
using SuperGrid2D;

public class FoodCoreRenderer : SmoothRenderer<Food, CoreSprite>
{
    public override float Z
    {
        get
        {
            return 10f;
        }
    }

    public override float SpawnTime
    {
        get
        {
            return 1f;
        }
    }

    public override float DestroyTime
    {
        get
        {
            return 1f;
        }
    }

    public override float CoreRadius
    {
        get
        {
            return SpawnScale * Unit.CoreRadius;
        }
    }

    public override float SmoothFogRadius
    {
        get
        {
            return 0;
        }
    }

    public override float EnergySize
    {
        get
        {
            return SpawnScale * Unit.Energy;
        }
    }

    public override void OnStartAfterInit()
    {
        base.OnStartAfterInit();
        // Triangle units get the triangle core color; all other food gets the food core color.
        if (Unit is Triangle)
        {
            Tint = GameConstants.TriangleCoreColor;
        }
        else
        {
            Tint = GameConstants.FoodCoreColor;
        }
    }

    protected void FixedUpdate()
    {
        if (Unit.IsLeeched && !isNegBalance)
        {
            StartNegBalance();
        }
        else if (!Unit.IsLeeched && isNegBalance)
        {
            StopNegBalance();
        }
    }

    public override bool UpdateVisibility(Fog fog)
    {
        // A unit that is returning to or sitting in the pool reports invisible without changing
        // Visible.
        if (!Unit.IsReturningToPoolOrInPool)
        {

            var newVisible = fog.IsVisible(new Circle(
                Unit.Position, 1.25f * Unit.Mods.FoodEnergyToRadius(Unit.Energy)));

            Visible = newVisible;
            return newVisible;
        }


        return false;
    }
}
