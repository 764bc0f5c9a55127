/*
 * Wraps one System.Random per instance and turns its doubles in [0, 1) into floats and Unity
 * vectors over fixed ranges.
 */
using UnityEngine;
using System;

namespace AI
{
    public class ThreadSafeRandom
    {
        private System.Random _rand;

        public ThreadSafeRandom()
        {
            _rand = new System.Random();
        }

        public float Random01()
        {
            return (float) _rand.NextDouble();
        }

        public Vector2 Random01Vector2()
        {
            return new Vector2((float) _rand.NextDouble(), (float) _rand.NextDouble());
        }

        public Vector2 RandomNormalVector2()
        {
            // Each component is mapped from [0, 1) to [-1, 1) by -1 + 2x, so 0.25 gives -0.5,
            // before the vector is scaled to unit length.
            return new Vector2(-1f + (float) (2 * _rand.NextDouble()), -1f + (float) (2 * _rand.NextDouble())).normalized;
        }

        public Vector3 Random01Vector3()
        {
            return new Vector3((float) _rand.NextDouble(), (float) _rand.NextDouble(), (float) _rand.NextDouble());
        }

        public Vector2 Random11Vector2()
        {
            return new Vector2(-1f + (float) (2 * _rand.NextDouble()), -1f + (float) (2 * _rand.NextDouble()));
        }

        public Vector3 RandomNormal01Vector3()
        {
            // Only x and y are mapped to [-1, 1); z stays in [0, 1).
            return new Vector3(-1f + (float) (2 * _rand.NextDouble()), -1f + (float) (2 * _rand.NextDouble()), (float) _rand.NextDouble());
        }

        public Vector3 RandomSequenceSpace()
        {
            // Draws the same three [0, 1) components as Random01Vector3.
            return new Vector3((float)_rand.NextDouble(), (float)_rand.NextDouble(), (float)_rand.NextDouble());
        }
    }
}
