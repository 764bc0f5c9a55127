/*
 * Line segment shape with four operations. DistanceSquared measures from a point to the nearest
 * point on the segment. NoContactCertainty runs one separating-axis test along the segment's
 * perpendicular. Supercover walks the grid cells the segment passes through. Project turns the two
 * endpoints into an interval on an axis, which other shapes read during their own separation
 * tests.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SuperGrid2D
{
    /// <summary>
    /// Linear collision shape
    /// </summary>
    public partial struct Line : IConvex2D
    {
        /// <summary>
        /// Creates a linear collision shape
        /// </summary>
        /// <param name="v">Starting point of the line</param>
        /// <param name="w">End point of the line</param>
        public Line(Vector2 v, Vector2 w)
        {
            this.v = v;
            this.w = w;
        }

        /// <summary>
        /// Creates a linear collision shape
        /// </summary>
        /// <param name="vx">Starting point X</param>
        /// <param name="vy">Starting point Y</param>
        /// <param name="wx">End point X</param>
        /// <param name="wy">End point Y</param>
        public Line(float vx, float vy, float wx, float wy)
        {
            v = new Vector2(vx, vy);
            w = new Vector2(wx, wy);
        }

        /// <inheritdoc />
        public float DistanceSquared(Vector2 position)
        {
            // Squared length of the segment; a zero-length segment is measured as the point v,
            // which avoids dividing by zero below.
            float length = Utility.DistanceSquared(v, w);
            if (length < float.Epsilon)
                return Utility.DistanceSquared(v, position);

            // t places the nearest point along the segment, clamped to 0..1 so points beyond an
            // end measure to that endpoint; v=(0,0), w=(2,0), position=(3,1) gives 6/4=1.5,
            // clamped to 1, projection (2,0), result 2.
            float t = Mathf.Max(0, Mathf.Min(1, Vector2.Dot(position - v, w - v) / length));
            Vector2 projection = v + (w - v) * t;
            return Utility.DistanceSquared(position, projection);
        }

        /// <inheritdoc />
        public bool NoContactCertainty(IConvex2D shape)
        {
            float proj1min = 0f, proj1max = 0f, proj2min = 0f, proj2max = 0f;
            // The segment direction rotated a quarter turn; only this one axis is tested, so false
            // means only that this axis does not separate the shapes.
            Vector2 normal = new Vector2(-(w.y - v.y), w.x - v.x).normalized;
            shape.Project(normal, ref proj1min, ref proj1max);
            Project(normal, ref proj2min, ref proj2max);
            float iDist = Utility.IntervalDistance(proj1min, proj1max, proj2min, proj2max);
            if (iDist > 0)
                return true;
            return false;
        }

        /// <inheritdoc />
        public IEnumerable<Vector2Int> Supercover(IGridDimensions2D grid)
        {
            // Both endpoints are converted to cell units, so whole numbers fall on cell
            // boundaries.
            Vector2 relV = (v - grid.TopLeft) / grid.CellSize;
            Vector2 relW = (w - grid.TopLeft) / grid.CellSize;
            float deltaX = System.Math.Abs(relW.x - relV.x);
            float deltaY = System.Math.Abs(relW.y - relV.y);
            int x = Mathf.FloorToInt(relV.x);
            int y = Mathf.FloorToInt(relV.y);
            // n counts the cells to visit: one, plus each column boundary crossed, plus each row
            // boundary crossed.
            int n = 1;
            int xInc;
            float error;
            if (deltaX < float.Epsilon)
            {
                xInc = 0;
                error = float.PositiveInfinity;
            }
            else if (w.x > v.x)
            {
                xInc = 1;
                n += Mathf.FloorToInt(relW.x) - x;
                // error is the x-step fraction times deltaY minus the y-step fraction times
                // deltaX; relV=(0.5,0.5), relW=(2.5,1.5) gives -0.5, so x steps first and the
                // cells are (0,0),(1,0),(1,1),(2,1).
                error = (Mathf.Floor(relV.x) + 1 - relV.x) * deltaY;
            }
            else
            {
                xInc = -1;
                n += x - Mathf.FloorToInt(relW.x);
                error = (relV.x - Mathf.Floor(relV.x)) * deltaY;
            }
            int yInc;
            if (deltaY < float.Epsilon)
            {
                yInc = 0;
                error -= float.PositiveInfinity;
            }
            else if (w.y > v.y)
            {
                yInc = 1;
                n += Mathf.FloorToInt(relW.y) - y;
                error -= (Mathf.Floor(relV.y) + 1 - relV.y) * deltaX;
            }
            else
            {
                yInc = -1;
                n += y - Mathf.FloorToInt(relW.y);
                error -= (relV.y - Mathf.Floor(relV.y)) * deltaX;
            }
            for (;
                n > 0;
                --n)
            {
                // Cells outside the grid still use up a step, so the walk stays aligned with the
                // segment.
                if (x >= 0 && x < grid.Columns && y >= 0 && y < grid.Rows)
                    yield return new Vector2Int(x, y);
                // A positive error means a row boundary comes before the next column boundary; a
                // tie steps x.
                if (error > 0)
                {
                    y += yInc;
                    error -= deltaX;
                }
                else
                {
                    x += xInc;
                    error += deltaY;
                }
            }
        }

        /// <inheritdoc />
        public void Project(Vector2 normal, ref float min, ref float max)
        {
            float d1 = Vector2.Dot(normal, v);
            float d2 = Vector2.Dot(normal, w);
            if (d1 > d2)
            {
                max = d1;
                min = d2;
            }
            else
            {
                max = d2;
                min = d1;
            }
        }
    }
}
