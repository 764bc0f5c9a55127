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

    }
}
