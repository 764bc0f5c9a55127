using System;
using System.Collections.Generic;
using UnityEngine;

namespace SuperGrid2D
{
    /// <summary>
    /// Base of the collision grids: a fixed area split into cells that are created on demand,
    /// each holding the units whose shapes cover it.
    /// </summary>
    /// <typeparam name="T">Type of the objects being tracked by the grid</typeparam>
    /// <typeparam name="TCell">Type of the grid's cells</typeparam>
    public abstract class GridBase2D<T, TCell> : IGrid2D<T> where TCell : GridBase2D<T, TCell>.CellBase
    {
        private TCell[,] _cells;

        public Vector2 TopLeft { get; private set; }
        public float Width { get; private set; }
        public float Height { get; private set; }
        public int Columns { get; private set; }
        public int Rows { get; private set; }
        public Vector2 CellSize { get; private set; }
        public int Count { get; protected set; }

        protected GridBase2D(Vector2 topLeft, float width, float height, Vector2 cellSize)
        {
            TopLeft = topLeft;
            Width = width;
            Height = height;
            CellSize = cellSize;
            Columns = (int)System.Math.Ceiling(width / cellSize.x);
            Rows = (int)System.Math.Ceiling(height / cellSize.y);
            _cells = new TCell[Columns, Rows];
        }

        protected GridBase2D(Vector2 topLeft, float width, float height, float cellSize)
            : this(topLeft, width, height, new Vector2(cellSize, cellSize))
        {
        }

        protected GridBase2D(Vector2 center, float radius, float cellSize)
            : this(center - new Vector2(radius, radius), 2 * radius, 2 * radius, new Vector2(cellSize, cellSize))
        {
        }

        protected abstract TCell _createNewCell(Vector2Int location);

        /// <summary>
        /// Yields every cell on the shape's supercover, creating the missing ones.
        /// </summary>
        protected IEnumerable<TCell> _getOrCreateSupercover(IConvex2D shape)
        {
            foreach (Vector2Int c in shape.Supercover(this))
            {
                TCell cell = _cells[c.x, c.y];
                if (cell == null)
                    _cells[c.x, c.y] = cell = _createNewCell(c);
                yield return cell;
            }
        }

        /// <summary>
        /// Yields each unit wrapper stored in the existing cells of the shape's supercover once.
        /// </summary>
        private IEnumerable<UnitWrapper> _wrappersOnSupercover(IConvex2D shape)
        {
            HashSet<UnitWrapper> seen = new HashSet<UnitWrapper>();
            foreach (Vector2Int c in shape.Supercover(this))
            {
                TCell cell = _cells[c.x, c.y];
                if (cell == null)
                    continue;
                foreach (UnitWrapper wrapper in cell.Wrappers)
                {
                    if (seen.Add(wrapper))
                        yield return wrapper;
                }
            }
        }

        /// <summary>
        /// Shapes touch unless one of them is certain that they don't.
        /// </summary>
        private static bool _touches(IConvex2D a, IConvex2D b)
        {
            return !a.NoContactCertainty(b) && !b.NoContactCertainty(a);
        }

        public virtual void Clear()
        {
            _cells = new TCell[Columns, Rows];
            Count = 0;
        }

        public IEnumerable<T> Contact(IConvex2D shape)
        {
            foreach (UnitWrapper wrapper in _wrappersOnSupercover(shape))
            {
                if (_touches(shape, wrapper.Shape))
                    yield return wrapper.Unit;
            }
        }

        public IEnumerable<T> ContactWhich(IConvex2D shape, Predicate<T> predicate)
        {
            foreach (T unit in Contact(shape))
            {
                if (predicate(unit))
                    yield return unit;
            }
        }

        public T FirstContact(IConvex2D shape)
        {
            foreach (T unit in Contact(shape))
                return unit;
            return default(T);
        }

        public T FirstContactWhich(IConvex2D shape, Predicate<T> predicate)
        {
            foreach (T unit in ContactWhich(shape, predicate))
                return unit;
            return default(T);
        }

        /// <summary>
        /// Every unit stored in the cells the shape covers that passes the predicate, without
        /// testing the shapes themselves.
        /// </summary>
        public IEnumerable<T> All(IConvex2D shape, Predicate<T> predicate)
        {
            foreach (UnitWrapper wrapper in _wrappersOnSupercover(shape))
            {
                if (predicate(wrapper.Unit))
                    yield return wrapper.Unit;
            }
        }

        /// <summary>
        /// A subdivision within the grid
        /// </summary>
        public abstract class CellBase
        {
            protected abstract IEnumerable<UnitWrapper> _unitWrappers { get; }

            internal IEnumerable<UnitWrapper> Wrappers
            {
                get { return _unitWrappers; }
            }
        }

        /// <summary>
        /// A unit with the shape it was inserted under
        /// </summary>
        public class UnitWrapper
        {
            public readonly T Unit;
            public readonly IConvex2D Shape;

            public UnitWrapper(T unit, IConvex2D shape)
            {
                Unit = unit;
                Shape = shape;
            }
        }
    }
}
