using UnityEngine;

namespace SuperGrid2D
{
    /// <summary>
    /// Small vector helpers of the shapes
    /// </summary>
    public static class Utility
    {
        public static float Dot(Vector2 normal, float x, float y)
        {
            return normal.x * x + normal.y * y;
        }

        /// <summary>
        /// Gap between the intervals [minA, maxA] and [minB, maxB]; negative when they overlap.
        /// </summary>
        public static float IntervalDistance(float minA, float maxA, float minB, float maxB)
        {
            return minA < minB ? minB - maxA : minA - maxB;
        }

        public static float DistanceSquared(Vector2 a, Vector2 b)
        {
            float dx = a.x - b.x;
            float dy = a.y - b.y;
            return dx * dx + dy * dy;
        }
    }
}
