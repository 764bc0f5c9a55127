/*
 * Treats one clip as equal slices and picks where each play starts: NextPosition advances the
 * slice according to the playback type and returns its start time, while Duration is the length of
 * one slice.
 */
using System;
using UnityEngine;
namespace Audio
{
    public class SlicedAudioClip
    {
        public enum SlicePlaybackType
        {
            None,
            RoundRobin,
            Random
        }
        public AudioClip AudioClip;
        public readonly int Slices;
        public readonly double Duration;

        public SlicePlaybackType PlaybackType { get; set; }
        /// <summary>
        /// Starts at 0, so round-robin's first read yields slice 1: with a 2-second clip in 4
        /// slices, successive reads return 0.5, 1.0, 1.5, then 0.
        /// </summary>
        private int lastPlayedSlice = 0;
        public float NextPosition
        {
            get
            {
                switch (PlaybackType)
                {
                    case SlicePlaybackType.RoundRobin:
                        lastPlayedSlice = (lastPlayedSlice + 1) % Slices;
                        break;
                    case SlicePlaybackType.Random:
                        lastPlayedSlice = UnityEngine.Random.Range(0, Slices);
                        break;
                    default:
                        lastPlayedSlice = 0;
                        break;
                }
                return (AudioClip.length / Slices) * lastPlayedSlice;
            }
        }
        public SlicedAudioClip(string resource, int slices, SlicePlaybackType playbackType)
        {
            // A missing resource leaves AudioClip null, so reading its length below throws. A
            // slice count of 0 makes Duration infinite and makes the round-robin modulo throw.
            AudioClip = Resources.Load<AudioClip>(resource);
            Slices = slices;
            PlaybackType = playbackType;
            Duration = AudioClip.length / Slices;
        }
        public SlicedAudioClip(string resource) : this(resource, 1, SlicePlaybackType.None) { }
        public SlicedAudioClip(string resource, int slices) : this(resource, slices, SlicePlaybackType.RoundRobin) { }
    }
}
