/*
 * Static tables for powerup types: a weighted random pick, per-type permission flags, engaged
 * duration in ticks, the auto-leech range falloff and tip text.
 */
using UnityEngine;

public class Powerups
{
    /// <summary>
    /// Order matters: RandomPowerupType maps distribution index i to value i+1, so weights follow
    /// this order after None.
    /// </summary>
    public enum PowerupTypes { None, Haste, Long, Bulk, Cut, AutoLeech }

    /// <summary>
    /// A new array is built on each access. Bulk's weight of 0 means the cumulative threshold does
    /// not grow there, so Bulk is never drawn from this table.
    /// </summary>
    public static float[] DefaultDistribution => new float[] {
        0.2f, /* Haste */
        0.1f, /* Long */
        0f, /* Bulk */
        0.4f, /* Cut */
        0.3f, /* Auto */
    };

    /// <summary>
    /// Walks cumulative weights: with the default table, rand 0.35 passes 0.2, 0.3 and 0.3, then
    /// meets 0.7 at i=3 and returns Cut. If rand is not below the total weight, the result is None.
    /// </summary>
    public static PowerupTypes RandomPowerupType(float[] distribution)
    {
        float rand = UnityEngine.Random.value;
        float thrs = 0;
        for (int i = 0; i < distribution.Length; i++)
        {
            thrs += distribution[i];
            if (rand < thrs)
            {
                return (PowerupTypes)(i + 1);
            }
        }
        return PowerupTypes.None;
    }

    public static bool CanLeech (PowerupTypes powerupType)
    {
        switch (powerupType)
        {
            case PowerupTypes.None: return false;
            case PowerupTypes.Bulk: return false;
            case PowerupTypes.Cut: return true;
            case PowerupTypes.Haste: return true;
            case PowerupTypes.Long: return false;
            case PowerupTypes.AutoLeech: return false;
            default: return false;
        }
    }

    public static bool CanNew (PowerupTypes powerupType)
    {
        switch (powerupType)
        {
            case PowerupTypes.None: return true;
            case PowerupTypes.Bulk: return true;
            case PowerupTypes.Cut: return true;
            case PowerupTypes.Haste: return true;
            case PowerupTypes.Long: return true;
            case PowerupTypes.AutoLeech: return true;
            default: return true;
        }
    }

    public static bool CanMerge (PowerupTypes powerupType, bool mergeWithIsLeeching)
    {
        switch (powerupType)
        {
            case PowerupTypes.None: return true;
            case PowerupTypes.Bulk: return true;
            case PowerupTypes.Cut: return true;
            case PowerupTypes.Haste: return true;
            case PowerupTypes.Long: return true;
            case PowerupTypes.AutoLeech: return false;
            default: return false;
        }
    }

    /// <summary>
    /// AutoLeech's 250 here matches the divisor in AutoLeechRangeMul.
    /// </summary>
    public static int GetTicks (PowerupTypes powerupType)
    {
        switch (powerupType)
        {
            case PowerupTypes.None: return 0;
            case PowerupTypes.Bulk: return 0;
            case PowerupTypes.Cut: return 0;
            case PowerupTypes.Haste: return 99999;
            case PowerupTypes.Long: return 0;
            case PowerupTypes.AutoLeech: return 250;
            default: return 0;
        }
    }

    /// <summary>
    /// dist is the elapsed fraction of 250 ticks, and the result is 1 − dist³. At 250 ticks left it
    /// is 1, at 125 it is 0.875, and at 0 it is 0, so range stays high and drops late.
    /// </summary>
    public static float AutoLeechRangeMul (Powerup autoLeechPu)
    {
        float dist = 1 - (float)autoLeechPu.EngagedTicksLeft / 250;
        return 1 - dist * dist * dist;
    }

    /// <summary>
    /// None and unlisted types return an empty string.
    /// </summary>
    public static string PowerupTipText (PowerupTypes powerupType)
    {
        switch (powerupType)
        {
            case Powerups.PowerupTypes.Haste:
                return "Drag me onto a cell";
            case Powerups.PowerupTypes.Long:
                return "Drag me as far as you can reach";
            case Powerups.PowerupTypes.Bulk:
                return "Drag me somewhere";
            case Powerups.PowerupTypes.Cut:
                return "Drag me over a link or block";
            case Powerups.PowerupTypes.AutoLeech:
                return "Drag me close to others";
            default:
                return string.Empty;
        }
    }

}
