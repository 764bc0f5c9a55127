/*
 * Pooled player for a single slice. Play seeks to the clip's next slice and schedules a stop one
 * slice later. Update runs the frame callback while the sound plays and returns the object to the
 * pool once playback ends.
 */
using System;
using UnityEngine;
namespace Audio
{
    public class SlicedSound : Pool.PoolEntity
    {
        public AudioSource AudioSource;
        private Action<AudioSource> frameCallback;
        public void Play(SlicedAudioClip clip, Action<AudioSource> frame)
        {
            AudioSource.clip = clip.AudioClip;
            frameCallback = frame;
            AudioSource.time = clip.NextPosition;
            AudioSource.Play();
            // Without this scheduled end on the DSP clock, the rest of the clip would keep
            // playing; the stop is also what lets Update return the sound to the pool.
            AudioSource.SetScheduledEndTime(AudioSettings.dspTime + clip.Duration);
        }
        protected override void OnWillReturnToPool()
        {
            base.OnWillReturnToPool();
            AudioSource.clip = null;
        }
        void Update()
        {
            if (AudioSource.isPlaying == false)
            {
                ReturnToPool();
            }
            else
                frameCallback?.Invoke(AudioSource);
        }
        protected override void OnDidReturnToPool()
        {
            base.OnDidReturnToPool();
            AudioSource.loop = false;
            if (AudioSource.isPlaying)
            {
                AudioSource.Stop();
            }
        }
    }
}
