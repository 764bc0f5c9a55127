/*
 * Scene-wide audio singleton. Awake publishes Instance, builds a pool of SlicedSound objects, and
 * creates three looping sources for transport, burst and drag, each with its unsliced clip. Play
 * takes a pooled sound under a new key, applies an optional one-time setup to its AudioSource, and
 * hands the clip and the per-frame callback to SlicedSound.Play. EnableSound attaches an AudioHook
 * to the local input controller or destroys the current one.
 */
using System;
using UnityEngine;
using Audio;
namespace Audio
{
    public class AudioManager : MonoBehaviour
    {
        public GameObject SoundPrefab;
        public GameObject TransportSoundPrefab;
        public Pool.UnitPool<SlicedSound> SoundPool;
        public AudioSource TransportSource { get; private set; }
        public AudioSource BurstSource { get; private set; }
        public AudioSource DragSource { get; private set; }
        public static AudioManager Instance { get; private set; }
        /// <summary>
        /// Source of pool keys. NewSoundKey pre-increments, so the first key is 1 and each Play
        /// gets a key this manager has not used before.
        /// </summary>
        private int keyCounter;
        void Awake()
        {
            Instance = this;
            SoundPool = Pool.UnitPool<SlicedSound>.LoadNew(CreateSoundObject, 10);
            TransportSource = CreateTransportSoundObject(transform);
            TransportSource.loop = true;
            TransportSource.clip = AudioClips.Transport.AudioClip;
            BurstSource = CreateTransportSoundObject(transform);
            BurstSource.loop = true;
            BurstSource.clip = AudioClips.FastTransport.AudioClip;
            DragSource = CreateTransportSoundObject(transform);
            DragSource.loop = true;
            DragSource.clip = AudioClips.Drag.AudioClip;
        }
        private SlicedSound CreateSoundObject(Transform t)
        {
            return Instantiate(SoundPrefab, t).GetComponent<SlicedSound>();
        }
        private AudioSource CreateTransportSoundObject(Transform t)
        {
            return Instantiate(TransportSoundPrefab, t).GetComponent<AudioSource>();
        }
        private int NewSoundKey => ++keyCounter;
        public void Play(SlicedAudioClip clip, Action<AudioSource> frame)
        {
            Play(clip, null, frame);
        }
        /// <summary>
        /// setup runs once before playback starts, while frame runs on every frame that the
        /// SlicedSound stays playing.
        /// </summary>
        public void Play(SlicedAudioClip clip, Action<AudioSource> setup, Action<AudioSource> frame)
        {
            var sound = SoundPool.Get(NewSoundKey);
            setup?.Invoke(sound.AudioSource);
            sound.Play(clip, frame);
        }
        public void EnableSound(bool enabled)
        {
            if (enabled)
            {
                // Attaches only when an input controller exists and no hook is live, so enabling
                // twice still leaves a single hook.
                if (FungiLocalInputController.Instance == null)
                    Debug.Log("Enabling sound but no input controller present");
                else if (AudioHook.Instance == null)
                    AudioHook.Attach(FungiLocalInputController.Instance, FungiLocalInputController.Instance.session);
            }
            else if (AudioHook.Instance != null)
                Destroy(AudioHook.Instance.gameObject);
        }
    }
}
