using System;
using System.Collections.Generic;
using UnityEngine;

namespace SuperGrid2D {
    /// <summary>
    /// Represents a grid with a generic interface and interactions of elements generic, with the major element being the location of the element, within this grid,
    /// which it can directly update, both as a (small) list, or, access under the index with another direct access with magnitude smaller than Width * Height, or max Width * Height access.
    /// It is made for non-static type objects of high dynamicity, such as computer game entities, opposite to Quadtrees. Its purpose is when there are specific sizes of objects,
    /// which are dynamic, giving the reason to use a grid.
    /// </summary>
    public interface IGrid2D<T> : IGridDimensions2D {
        int Count { get; }
        /// <summary>
        /// Returns the first element touching the shape. The Which variants also require the
        /// predicate to hold.
        /// </summary>
        T FirstContact(IConvex2D shape);
        T FirstContactWhich(IConvex2D shape, Predicate<T> predicate);
        IEnumerable<T> Contact(IConvex2D shape);
        IEnumerable<T> ContactWhich(IConvex2D shape, Predicate<T> predicate);
    }
    /// <summary>
    /// Float Width and Height over integer Columns and Rows give cell size. For example, a width of
    /// 100 over 10 columns is 10 per cell.
    /// </summary>
    public interface IGridDimensions2D {
        Vector2 TopLeft { get; }
        Vector2 CellSize { get; }
        float Width { get; }
        float Height { get; }
        int Columns { get; }
        int Rows { get; }
    }
}
