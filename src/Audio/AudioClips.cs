/*
 * Lazily builds and caches the game's sound clips: each property loads its resource the first time
 * it is read and returns the same SlicedAudioClip afterwards. Clips built with a slice count of 4
 * cycle through four equal slices in round-robin order. Transport, fast transport and drag are
 * built whole, as one slice. Because loading happens on first read, the first caller pays the load
 * cost, as AudioManager's Awake does when it reads the three unsliced clips to set up its looping
 * sources.
 */
using UnityEngine;
namespace Audio
{
    public static class AudioClips
    {
        /// <summary>
        /// Null until AxonNormal is first read; this null check decides when Resources.Load runs,
        /// and the other backing fields follow the same pattern.
        /// </summary>
        private static SlicedAudioClip _axonNormal;
        public static SlicedAudioClip AxonNormal
        {
            get
            {
                if (_axonNormal == null)
                    _axonNormal = new SlicedAudioClip("Sound/axon", 4);
                return _axonNormal;
            }
        }
        private static SlicedAudioClip _axonAnchor;
        public static SlicedAudioClip AxonAnchor
        {
            get
            {
                if (_axonAnchor == null)
                    _axonAnchor = new SlicedAudioClip("Sound/anchor", 4);
                return _axonAnchor;
            }
        }
        private static SlicedAudioClip _grab;
        public static SlicedAudioClip Grab
        {
            get
            {
                if (_grab == null)
                    _grab = new SlicedAudioClip("Sound/grab", 4);
                return _grab;
            }
        }
        private static SlicedAudioClip _burst;
        public static SlicedAudioClip Burst
        {
            get
            {
                if (_burst == null)
                    _burst = new SlicedAudioClip("Sound/burst", 4);
                return _burst;
            }
        }
        private static SlicedAudioClip _transport;
        public static SlicedAudioClip Transport
        {
            get
            {
                // Built with the one-argument constructor, so it has one slice and no slice
                // cycling: NextPosition is always 0 and Duration is the full clip length, which
                // suits its use as a looping source.
                if (_transport == null)
                    _transport = new SlicedAudioClip("Sound/transport");
                return _transport;
            }
        }
        private static SlicedAudioClip _fastTransport;
        public static SlicedAudioClip FastTransport
        {
            get
            {
                if (_fastTransport == null)
                    _fastTransport = new SlicedAudioClip("Sound/fasttransport");
                return _fastTransport;
            }
        }
        private static SlicedAudioClip _drag;
        public static SlicedAudioClip Drag
        {
            get
            {
                if (_drag == null)
                    _drag = new SlicedAudioClip("Sound/drag");
                return _drag;
            }
        }
        private static SlicedAudioClip _grow;
        public static SlicedAudioClip Grow
        {
            get
            {
                if (_grow == null)
                    _grow = new SlicedAudioClip("Sound/grow", 4);
                return _grow;
            }
        }
        private static SlicedAudioClip _invert;
        public static SlicedAudioClip Invert
        {
            get
            {
                if (_invert == null)
                    _invert = new SlicedAudioClip("Sound/invert", 4);
                return _invert;
            }
        }
        private static SlicedAudioClip _leech;
        public static SlicedAudioClip Leech
        {
            get
            {
                if (_leech == null)
                    _leech = new SlicedAudioClip("Sound/leech", 4);
                return _leech;
            }
        }
        private static SlicedAudioClip _upgrade;
        public static SlicedAudioClip Upgrade
        {
            get
            {
                if (_upgrade == null)
                    _upgrade = new SlicedAudioClip("Sound/upgrade", 4);
                return _upgrade;
            }
        }
    }
}
