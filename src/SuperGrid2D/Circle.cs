using System.Collections.Generic;
using UnityEngine;

namespace SuperGrid2D
{
    /// <summary>
    /// Circular collision shape
    /// </summary>
    public partial struct Circle : IConvex2D
    {
        /// <summary>
        /// Creates a circle.
        /// </summary>
        /// <param name="center">Center of the circle</param>
        /// <param name="radius">Radius of the circle</param>
        public Circle(Vector2 center, float radius)
        {
            this.center = center;
            this.radius = radius;
        }

        /// <summary>
        /// Creates a circle.
        /// </summary>
        /// <param name="x">X-coordinate of the center</param>
        /// <param name="y">Y-coordinate of the center</param>
        /// <param name="radius">Radius of the circle</param>
        public Circle(float x, float y, float radius)
        {
            this.center = new Vector2(x, y);
            this.radius = radius;
        }

        /// <inheritdoc />
        public float DistanceSquared(Vector2 position)
        {
            // Distance to the circle's edge; e.g. point 5 away with radius 3 gives 2, returned as
            // 4.
            float dist = Vector2.Distance(position, center) - radius;
            // Points inside the circle count as distance zero.
            return dist > 0 ? dist * dist : 0;
        }

        /// <inheritdoc />
        public bool NoContactCertainty(IConvex2D shape)
        {
            // True only when the other shape is farther than the radius from the center, so any
            // overlap yields false.
            return shape.DistanceSquared(center) > radius * radius;
        }

        /// <inheritdoc />
        public IEnumerable<Vector2Int> Supercover(IGridDimensions2D grid)
        {
            Vector2 relPos = center - grid.TopLeft;
            // Covers the circle's bounding square, so corner cells outside the circle itself are
            // included.
            int x0 = (int)System.Math.Max(0, (relPos.x - radius) / grid.CellSize.x);
            int y0 = (int)System.Math.Max(0, (relPos.y - radius) / grid.CellSize.y);
            int x1 = (int)System.Math.Min(grid.Columns - 1, (relPos.x + radius) / grid.CellSize.x);
            int y1 = (int)System.Math.Min(grid.Rows - 1, (relPos.y + radius) / grid.CellSize.y);
            for (int i = x0; i <= x1; i++)
            {
                for (int j = y0; j <= y1; j++)
                {
                    yield return new Vector2Int(i, j);
                }
            }
        }

        /// <inheritdoc />
        public void Project(Vector2 normal, ref float min, ref float max)
        {
            float d = Vector2.Dot(normal, center);
            // Assumes a unit normal; otherwise the radius is not on the same scale as the dot
            // product.
            min = d - radius;
            max = d + radius;
        }
    }
}
