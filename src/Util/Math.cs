using SuperGrid2D;
using UnityEngine;

namespace Util
{
    /// <summary>
    /// Small maths helpers
    /// </summary>
    public static class Math
    {
        private const float TwoPi = 2f * Mathf.PI;

        /// <summary>
        /// Wraps an angle in radians into [0, 2π).
        /// </summary>
        public static float WrapRadians(float radians)
        {
            radians %= TwoPi;
            return radians < 0 ? radians + TwoPi : radians;
        }

        public static Vector2 Abs(Vector2 v)
        {
            return new Vector2(Mathf.Abs(v.x), Mathf.Abs(v.y));
        }

        /// <summary>
        /// Raises value to a whole power by repeated multiplication.
        /// </summary>
        public static float UintPow(float value, uint power)
        {
            float result = 1f;
            for (uint i = 0; i < power; i++)
                result *= value;
            return result;
        }

        public static int UintPow(int value, uint power)
        {
            int result = 1;
            for (uint i = 0; i < power; i++)
                result *= value;
            return result;
        }

        public static float DistanceSquared(Vector2 a, Vector2 b)
        {
            return DistanceSquared(a.x, a.y, b.x, b.y);
        }

        public static float DistanceSquared(Vector2 a, float x, float y)
        {
            return DistanceSquared(a.x, a.y, x, y);
        }

        public static float DistanceSquared(float x1, float y1, float x2, float y2)
        {
            float dx = x1 - x2;
            float dy = y1 - y2;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Whether two rectangles, each given by its minimum and maximum corner, overlap or touch.
        /// </summary>
        public static bool RectOverlaps(Vector2 upperLeftA, Vector2 bottomRightA, Vector2 upperLeftB, Vector2 bottomRightB)
        {
            return upperLeftA.x <= bottomRightB.x && bottomRightA.x >= upperLeftB.x
                && upperLeftA.y <= bottomRightB.y && bottomRightA.y >= upperLeftB.y;
        }

        public static bool RectOverlaps(AABB a, AABB b)
        {
            return RectOverlaps(a.topLeft, a.bottomRight, b.topLeft, b.bottomRight);
        }
    }
}
