/*
 * Returns true during the first half of each 2·blinkTemp time period.
 */
using UnityEngine;

public static class BlinkSync
{
    public static bool Transparent(float blinkTemp, float offset)
    {
        return (Time.time + offset) % (blinkTemp * 2) < blinkTemp;
    }
}
