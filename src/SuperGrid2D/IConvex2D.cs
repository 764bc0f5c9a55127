using System.Collections.Generic;
using UnityEngine;

namespace SuperGrid2D {
    public interface IConvex2D {
        /// <summary>
        /// Yields every grid cell the shape overlaps, as integer cell coordinates.
        /// </summary>
        IEnumerable<Vector2Int> Supercover(IGridDimensions2D grid);

        /// <summary>
        /// Returns if it is certain that no collision, or touching, can occur between the two shapes.
        /// </summary>
        bool NoContactCertainty(IConvex2D shape);

        /// <summary>
        /// Squared distance from the position to the shape; zero inside it.
        /// </summary>
        float DistanceSquared(Vector2 position);

        /// <summary>
        /// Projects the shape onto the normal, giving the interval it covers on that axis.
        /// </summary>
        void Project(Vector2 normal, ref float min, ref float max);

    }
}
