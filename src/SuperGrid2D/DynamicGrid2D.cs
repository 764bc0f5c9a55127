using System.Collections.Generic;
using UnityEngine;

namespace SuperGrid2D
{
    /// <summary>
    /// The dynamic collection ensures that units can be added and removes without resolving collisions.
    /// Units can also be updated without clearing the grid.
    /// </summary>
    /// <remarks>
    /// Makes use of the Supercover Algorithm which is considerably faster than Bresenham when working with one-unit cells.
    /// </remarks>
    /// <typeparam name="TKey">Type of the unit identifiers</typeparam>
    /// <typeparam name="T">Type of the objects being tracked by the collection</typeparam>
    public partial class DynamicGrid2D<TKey, T> : GridBase2D<T, DynamicGrid2D<TKey, T>.DynamicCell2D>
    {
        /// <summary>
        /// Constructs a new collision-detection grid with the specified dimensions.
        /// </summary>
        /// <param name="topLeft">Top-left corner of the grid</param>
        /// <param name="width">Width of the grid</param>
        /// <param name="height">Height of the grid</param>
        /// <param name="cellSize">Dimensions of the grid's cells</param>
        public DynamicGrid2D(Vector2 topLeft, float width, float height, Vector2 cellSize) : base(topLeft, width, height, cellSize)
        {
            wrappers = new Dictionary<TKey, UnitWrapper>();
        }

        /// <summary>
        /// Constructs a new collision-detection grid with the specified dimensions.
        /// </summary>
        /// <param name="topLeft">Top-left corner of the grid</param>
        /// <param name="width">Width of the grid</param>
        /// <param name="height">Height of the grid</param>
        /// <param name="cellSize">Size of the grid's square cells</param>
        public DynamicGrid2D(Vector2 topLeft, float width, float height, float cellSize) : base(topLeft, width, height, cellSize)
        {
            wrappers = new Dictionary<TKey, UnitWrapper>();
        }

        /// <summary>
        /// Constructs a new collision-detection grid with the specified dimensions.
        /// </summary>
        /// <param name="center">Center of the grid</param>
        /// <param name="radius">Radial extent of the grid</param>
        /// <param name="cellSize">Size of the grid's square cells</param>
        public DynamicGrid2D(Vector2 center, float radius, float cellSize) : base(center, radius, cellSize)
        {
            wrappers = new Dictionary<TKey, UnitWrapper>();
        }

        /// <inheritdoc />
        protected override DynamicCell2D _createNewCell(Vector2Int location)
        {
            return new DynamicCell2D();
        }

        /// <summary>
        /// Adds a unit to the grid.
        /// </summary>
        /// <param name="key">Identifier of the unit</param>
        /// <param name="unit">The unit to be collision-tested</param>
        /// <param name="shape">Collision shape to be inserted into the grid</param>
        public void Add(TKey key, T unit, IConvex2D shape)
        {
            // The wrapper pairs the unit with the exact shape it was inserted under, so Remove and
            // Update can recompute the same supercover and reach every cell holding the key.
            UnitWrapper wrapper = new UnitWrapper(unit, shape);
            // Added before the cells, so a duplicate key throws before any cell is written.
            wrappers.Add(key, wrapper);
            // Cells on the shape's supercover are created on demand; a shape lying fully outside
            // the grid covers no cell and is tracked only in the dictionary.
            foreach (DynamicCell2D cell in _getOrCreateSupercover(shape))
            {
                cell.Add(key, wrapper);
            }
            Count++;
        }

        /// <summary>
        /// Removes a unit from the grid.
        /// </summary>
        /// <param name="key">Identifier of the unit</param>
        /// <returns>True if the unit was successfully removed.</returns>
        public bool Remove(TKey key)
        {
            if (wrappers.TryGetValue(key, out UnitWrapper wrapper))
            {
                // Uses the stored shape rather than any current position, so removal must come
                // before the unit's shape changes without an Update.
                foreach (DynamicCell2D cell in _getOrCreateSupercover(wrapper.Shape))
                {
                    cell.Remove(key);
                }
                wrappers.Remove(key);
                // Count is kept in step with wrappers; Clear resets wrappers but relies on
                // base.Clear for Count.
                Count--;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <inheritdoc />
        public bool ContainsKey(TKey key)
        {
            return wrappers.ContainsKey(key);
        }

        /// <summary>
        /// Moves an existing unit to a new collision shape.
        /// </summary>
        /// <param name="key">Identifier of the unit to be updated.</param>
        /// <param name="newShape">The new collision shape of the unit</param>
        public void Update(TKey key, IConvex2D newShape)
        {
            // Throws KeyNotFoundException for an unknown key, before any cell is touched.
            UnitWrapper oldWrapper = wrappers[key];

            // Old cells are emptied first so a cell shared by the old and new supercover does not
            // hit a duplicate key in Add.
            foreach (DynamicCell2D cell in _getOrCreateSupercover(oldWrapper.Shape))
            {
                cell.Remove(key);
            }

            // A new wrapper is built because the shape lives in the wrapper; the unit itself is
            // carried over.
            UnitWrapper newWrapper = new UnitWrapper(oldWrapper.Unit, newShape);

            foreach (DynamicCell2D cell in _getOrCreateSupercover(newShape))
            {
                cell.Add(key, newWrapper);
            }
            // Replacing the entry keeps later Remove or Update calls on the new supercover.
            wrappers[key] = newWrapper;
        }

        /// <inheritdoc />
        public override void Clear()
        {
            base.Clear();
            wrappers.Clear();
        }

        /// <summary>
        /// Returns the unit stored under the specified key
        /// </summary>
        /// <param name="key">The key to look up</param>
        /// <returns>The stored unit</returns>
        public T this[TKey key]
        {
            get
            {
                return wrappers[key].Unit;
            }
        }

        /// <summary>
        /// Returns an enumerator for the stored units
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            // Yields each unit once, in dictionary order, however many cells it covers.
            foreach (UnitWrapper wrapper in wrappers.Values)
            {
                yield return wrapper.Unit;
            }
        }

        /// <summary>
        /// A subdivision within the grid
        /// </summary>
        public partial class DynamicCell2D : CellBase
        {
            /// <inheritdoc />
            protected override IEnumerable<UnitWrapper> _unitWrappers
            {
                get
                {
                    // Keyed storage lets a unit be removed from one cell without scanning the
                    // others.
                    return _unitDictionary.Values;
                }
            }

            public void Add(TKey key, UnitWrapper wrapper)
            {
                _unitDictionary.Add(key, wrapper);
            }

            public bool Remove(TKey key)
            {
                return _unitDictionary.Remove(key);
            }

            /// <inheritdoc />
            public DynamicCell2D()
            {
                _unitDictionary = new Dictionary<TKey, UnitWrapper>();
            }
        }
    }
}
