using System.Collections.Generic;
using UnityEngine;

namespace SuperGrid2D
{
    /// <summary>
    /// Axis-Aligned Bounding Box
    /// </summary>
    public partial struct AABB : IConvex2D
    {
        /// <summary>
        /// Bounding box defined by minimum and maximum X and Y coordinates
        /// </summary>
        /// <param name="minX">X-axis minimum</param>
        /// <param name="minY">Y-axis minimum</param>
        /// <param name="maxX">X-axis maximum</param>
        /// <param name="maxY">Y-axis maximum</param>
        public AABB(float minX, float minY, float maxX, float maxY)
        {
            topLeft = new Vector2(minX, minY);
            bottomRight = new Vector2(maxX, maxY);
        }

        /// <summary>
        /// Bounding box defined by top left corner, width and height
        /// </summary>
        /// <param name="topLeft">X-axis minimum</param>
        /// <param name="width">Width of the bounding box</param>
        /// <param name="height">Height of the bounding box</param>
        public AABB(Vector2 topLeft, float width, float height)
        {
            this.topLeft = topLeft;
            bottomRight = new Vector2(topLeft.x + width, topLeft.y + height);
        }

        /// <summary>
        /// Bounding box defined by top-left and bottom-right corners
        /// </summary>
        /// <param name="topLeft">Top-left corner of the bounding box</param>
        /// <param name="bottomRight">Bottom-right corner of the bounding box</param>
        public AABB(Vector2 topLeft, Vector2 bottomRight)
        {
            this.topLeft = topLeft;
            this.bottomRight = bottomRight;
        }

        /// <inheritdoc />
        public float DistanceSquared(Vector2 position)
        {
            // Clamps the point into the box; dx and dy are zero on any axis where the point lies
            // inside.
            float dx = position.x - System.Math.Max(System.Math.Min(position.x, bottomRight.x), topLeft.x);
            float dy = position.y - System.Math.Max(System.Math.Min(position.y, bottomRight.y), topLeft.y);
            // Zero for any point inside or on the box.
            return System.Math.Max(0, dx * dx + dy * dy);
        }

        /// <inheritdoc />
        public IEnumerable<Vector2Int> Supercover(IGridDimensions2D grid)
        {
            // Cell index from grid offset; e.g. topLeft.x 5, grid left 0, cell width 2 gives
            // column 2. Clamped at 0 so shapes left of the grid start at the first column.
            int x0 = (int)System.Math.Max(0, (topLeft.x - grid.TopLeft.x) / grid.CellSize.x);
            int y0 = (int)System.Math.Max(0, (topLeft.y - grid.TopLeft.y) / grid.CellSize.y);
            // Clamped to the last column; a box fully outside the grid gives x0 greater than x1
            // and yields nothing.
            int x1 = (int)System.Math.Min(grid.Columns - 1, (bottomRight.x - grid.TopLeft.x) / grid.CellSize.x);
            int y1 = (int)System.Math.Min(grid.Rows - 1, (bottomRight.y - grid.TopLeft.y) / grid.CellSize.y);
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
            float d = Vector2.Dot(normal, topLeft);
            // Starts both bounds at the first corner, then widens them with the other three
            // corners.
            min = max = d;
            d = Utility.Dot(normal, bottomRight.x, topLeft.y);
            if (d < min)
                min = d;
            else if (d > max)
                max = d;
            d = Utility.Dot(normal, topLeft.x, bottomRight.y);
            if (d < min)
                min = d;
            else if (d > max)
                max = d;
            d = Vector2.Dot(normal, bottomRight);
            if (d < min)
                min = d;
            else if (d > max)
                max = d;
        }

        /// <inheritdoc />
        public bool NoContactCertainty(IConvex2D shape)
        {
            // Separation is tested only on the two axes, so true proves no contact while false may
            // still mean no contact for shapes like rotated lines.
            float proj1min = 0f, proj1max = 0f, proj2min = 0f, proj2max = 0f;
            shape.Project(Vector2.up, ref proj1min, ref proj1max);
            Project(Vector2.up, ref proj2min, ref proj2max);
            // A positive interval distance means the projections do not overlap on that axis.
            float iDist = Utility.IntervalDistance(proj1min, proj1max, proj2min, proj2max);
            if (iDist > 0)
                return true;
            shape.Project(Vector2.right, ref proj1min, ref proj1max);
            Project(Vector2.right, ref proj2min, ref proj2max);
            iDist = Utility.IntervalDistance(proj1min, proj1max, proj2min, proj2max);
            if (iDist > 0)
                return true;
            return false;
        }
    }
}
