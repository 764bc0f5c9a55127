/*
 * Holds the stored state of partial types: the readonly geometry of three shape structs, and the
 * key-to-wrapper dictionaries that the dynamic grid and each of its cells keep.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SuperGrid2D
{
    // Fields of the partial shapes
    public partial struct Circle
    {
        internal readonly Vector2 center;
        internal readonly float radius;
    }

    public partial struct AABB
    {
        internal readonly Vector2 topLeft;
        internal readonly Vector2 bottomRight;
    }

    public partial struct Line
    {
        internal readonly Vector2 v;
        internal readonly Vector2 w;
    }

    public partial class DynamicGrid2D<TKey, T>
    {
        private readonly Dictionary<TKey, UnitWrapper> wrappers;

        public partial class DynamicCell2D
        {
            private readonly Dictionary<TKey, UnitWrapper> _unitDictionary;
        }
    }
}
