/*
 * Treats a single point as a collision shape for the grids. It falls into at most one cell, counts
 * as touching another shape only when that shape's squared distance to it is zero, and projects
 * onto an axis as a zero-length interval.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SuperGrid2D
{
    /// <summary>
    /// Point collision shape
    /// </summary>
    public struct Point : IConvex2D
    {
        private Vector2 position;

        public Point(Vector2 position)
        {
            this.position = position;
        }

        /// <inheritdoc />
        public float DistanceSquared(Vector2 position)
        {
            return Utility.DistanceSquared(this.position, position);
        }

        /// <inheritdoc />
        public bool NoContactCertainty(IConvex2D shape)
        {
            return shape.DistanceSquared(position) > 0;
        }

        /// <inheritdoc />
        public IEnumerable<Vector2Int> Supercover(IGridDimensions2D grid)
        {
            int x = Mathf.FloorToInt((position.x - grid.TopLeft.x) / grid.CellSize.x);
            int y = Mathf.FloorToInt((position.y - grid.TopLeft.y) / grid.CellSize.y);
            // A point outside the grid yields no cell, so the grid never stores it or finds it.
            // For example, with TopLeft.x 0 and cells 4 wide, x = 9 falls in column 2.
            if (x >= 0 && x < grid.Columns && y >= 0 && y < grid.Rows)
                yield return new Vector2Int(x, y);
        }

        /// <inheritdoc />
        public void Project(Vector2 normal, ref float min, ref float max)
        {
            min = max = Vector2.Dot(normal, position);
        }
    }
}
