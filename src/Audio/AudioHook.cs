/*
 * Plays the local player's sounds. Attach creates a GameObject with this component, Init
 * subscribes to the input controller's spawn, fungi-spawn and destroy events, and BindFungi
 * subscribes to the fungi's unit events. One-shot clips go through AudioManager.Play with a
 * callback that re-pans the sound and re-scales its volume from the viewport each frame. Update
 * throttles DoTransport, which drives the looping transport and burst sources, and runs DoSpawn
 * for the drag sound while a spawn drag is active. Teardown runs from OnDestroy, which stops
 * sounds and removes every subscription that Init and BindFungi added.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Scripting;
namespace Audio
{
    public partial class AudioHook : MonoBehaviour
    {
        private const float TransportPanSeperation = 0.5f;
        /// <summary>
        /// Set by Init and cleared in OnDestroy; AudioManager.EnableSound checks it so that a
        /// second hook is not attached.
        /// </summary>
        public static AudioHook Instance { get; private set; }
        private Session session;
        private FungiLocalInputController controller;
        private Fungi fungi;
        private bool isDestroyed;
        /// <summary>
        /// Smoothed drag speed that drives the drag source; reset to 0 at each spawn start so a new
        /// drag starts quiet.
        /// </summary>
        private float smoothSpawnMag;
        /// <summary>
        /// Time.time of the last throttled DoTransport from Update, used there to run it at most
        /// once per 0.15 seconds.
        /// </summary>
        private float lastTransportTime;
        /// <summary>
        /// Returns null and logs when no AudioManager exists, since every handler here plays
        /// through AudioManager.Instance.
        /// </summary>
        public static AudioHook Attach(FungiLocalInputController controller, Session session)
        {
            if (AudioManager.Instance == null)
            {
                Debug.LogError("No audiomanager instance!");
                return null;
            }
            GameObject g = new GameObject("AudioHook");
            var aud = g.AddComponent<AudioHook>();
            aud.Init(controller, session);
            Debug.Log("Attaching audiohook");
            return aud;
        }
        /// <summary>
        /// Destroying the GameObject triggers OnDestroy, which releases the controller and fungi;
        /// the flag skips a second Destroy once teardown has begun.
        /// </summary>
        private void onControllerWillDestroy(FungiController controller)
        {
            if (isDestroyed == false)
                Destroy(gameObject);
        }
        /// <summary>
        /// StopAll runs first, while isDestroyed is still false; the StopAll calls inside
        /// onFungiWillDestroy and releaseController then do nothing because the flag is set by
        /// then.
        /// </summary>
        private void OnDestroy()
        {
            StopAll();
            Debug.Log("Destroying audiohook");
            Instance = null;
            isDestroyed = true;
            if (fungi != null)
            {
                onFungiWillDestroy(fungi);
            }
            if (controller != null)
            {
                releaseController(controller);
            }
        }
        /// <summary>
        /// If the controller already has a fungi, it is bound right away, so a fungi that already
        /// exists gets its sound hooks without waiting for DidSpawnFungi.
        /// </summary>
        private void Init(FungiLocalInputController controller, Session session)
        {
            this.controller = controller;
            this.session = session;
            Debug.Log("AudioHook init");
            Instance = this;
            controller.OnSpawnEnd += onSpawnEnd;
            controller.OnSpawnStart += onSpawnStart;
            controller.WillDestroy += onControllerWillDestroy;
            controller.DidSpawnFungi += controllerSpawnedFungi;
            if (controller.Fungi != null)
                controllerSpawnedFungi(controller, controller.Fungi);
        }
        private void controllerSpawnedFungi(FungiController contr, Fungi fungi)
        {
            BindFungi(fungi);
        }
        private void BindFungi(Fungi fungi)
        {
            // Binding the same fungi twice would add every handler again and play each sound
            // twice, so a repeat bind is ignored.
            if (this.fungi == fungi)
            {
                Debug.Log("Aborting double audio bind");
                return;
            }
            this.fungi = fungi;
            fungi.WillDestroy += onFungiWillDestroy;
            fungi.DoSoundHooks = true;
            fungi.AxonAppears += axonAppeared;
            fungi.NodeAppears += nodeAppeared;
            fungi.AxonDidInvert += axonInvert;
            fungi.NodeDidUpgradeRange += nodeDidUpgrade;
            fungi.NodeDidBurst += nodeDidBurst;
            fungi.NodeDidAnchor += nodeDidAnchor;
            fungi.NodeIsLeeched += onIsLeeched;
            fungi.NodeWillDestroy += onNodeWillDestroy;
        }
        /// <summary>
        /// Removes exactly the handlers BindFungi adds; any handler added there must also be
        /// removed here, or it stays attached after teardown.
        /// </summary>
        private void onFungiWillDestroy(Fungi fungi)
        {
            fungi.WillDestroy -= onFungiWillDestroy;
            fungi.AxonAppears -= axonAppeared;
            fungi.NodeAppears -= nodeAppeared;
            fungi.AxonDidInvert -= axonInvert;
            fungi.NodeDidUpgradeRange -= nodeDidUpgrade;
            fungi.NodeDidBurst -= nodeDidBurst;
            fungi.NodeDidAnchor -= nodeDidAnchor;
            fungi.NodeIsLeeched -= onIsLeeched;
            fungi.NodeWillDestroy -= onNodeWillDestroy;
            this.fungi = null;
            StopAll();
        }
        private void releaseController(FungiLocalInputController controller)
        {
            controller.OnSpawnEnd -= onSpawnEnd;
            controller.OnSpawnStart -= onSpawnStart;
            controller.DidSpawnFungi -= controllerSpawnedFungi;
            controller.WillDestroy -= onControllerWillDestroy;
            this.session = null;
            this.controller = null;
            StopAll();
        }
        /// <summary>
        /// Returns all pooled one-shot sounds and stops the three looping sources; skipped after
        /// teardown or when no AudioManager exists.
        /// </summary>
        private void StopAll()
        {
            if (isDestroyed == false && AudioManager.Instance != null)
            {
                AudioManager.Instance.SoundPool.ReturnAll();
                AudioManager.Instance.BurstSource.Stop();
                AudioManager.Instance.TransportSource.Stop();
                AudioManager.Instance.DragSource.Stop();
            }
        }
        /// <summary>
        /// Clearing spawnHandle stops Update from calling DoSpawn. The grab sound plays, panned to
        /// the origin, only for a handle that is non-null and not invalid.
        /// </summary>
        private void onSpawnEnd(InputSpawnHandle _spawnHandle)
        {
            spawnHandle = null;
            AudioManager.Instance.DragSource.Stop();
            if (_spawnHandle != null && !_spawnHandle.Invalid)
                AudioManager.Instance.Play(AudioClips.Grab, source => PanSound(_spawnHandle.Origin, source));
        }
        /// <summary>
        /// Seeding prevDragPosition with the origin makes the first DoSpawn measure movement from
        /// where the drag began.
        /// </summary>
        private void onSpawnStart(InputSpawnHandle spawnHandle)
        {
            this.spawnHandle = spawnHandle;
            prevDragPosition = spawnHandle.OriginPosition;
            smoothSpawnMag = 0;
            AudioManager.Instance.DragSource.Play();
        }
        /// <summary>
        /// mag scales this frame's drag movement to a 1/30-second frame: moving 0.2 units in a
        /// 1/60-second frame gives 0.2 / 0.5 = 0.4. It is eased into smoothSpawnMag at rate
        /// deltaTime * 10, about 0.17 per frame at 60 fps. Volume is capped at 0.5, and pitch stays
        /// at 1 until the smoothed speed exceeds 1, rising to at most 4.
        /// </summary>
        private void DoSpawn()
        {
            Vector2 dragDelta = spawnHandle.TargetPosition - prevDragPosition;
            float mag = dragDelta.magnitude / (Time.deltaTime * 30);
            smoothSpawnMag = Mathf.Lerp(smoothSpawnMag, mag, Time.deltaTime * 10);
            AudioManager.Instance.DragSource.volume = Mathf.Clamp(smoothSpawnMag, 0, 0.5f);
            AudioManager.Instance.DragSource.pitch = Mathf.Clamp(smoothSpawnMag, 1f, 4f);
            prevDragPosition = spawnHandle.TargetPosition;
        }
        private void axonAppeared(Axon axon)
        {
            // Only anchor axons make a sound when they appear.
            if (axon.IsAnchor == false)
                return;
            // axonX is the x part of the unit direction from From to To, between -1 and 1. Each
            // frame the pan offset is normalizedTime * axonX - 0.5 * sign(axonX). For axonX = 1 it
            // moves from -0.5 at the clip start to 0.5 at its end, so the sound travels along the
            // axon. With four slices, one play covers a quarter of that range, starting where its
            // slice begins.
            float axonX = (axon.To.Position - axon.From.Position).normalized.x;
            AudioManager.Instance.Play(axon.IsAnchor ? AudioClips.AxonAnchor : AudioClips.AxonNormal, source =>
            {
                float normalizedTime = source.time / source.clip.length;
                PanSound(axon, source, normalizedTime * axonX - (0.5f * Mathf.Sign(axonX)));
                ZoomSound(source);
            });
        }
        private void nodeAppeared(Node node)
        {
            // Only leeching nodes make a sound here. The leech clip plays only when the node is
            // leeching from a Triangle, and DoTransport runs at once instead of waiting for the
            // next throttled Update.
            if (node.IsLeeching)
            {
                if (node.LeechingFrom is Triangle)
                    AudioManager.Instance.Play(AudioClips.Leech, source => { PanSound(node, source); ZoomSound(source); });
                DoTransport();
            }
        }
        private void onIsLeeched(Node leechedNode, Node leechedBy)
        {
            // Being leeched plays only when leechedNode is on screen.
            if (ViewportController.Instance.PointOnScreen(leechedNode.Position))
                AudioManager.Instance.Play(AudioClips.Leech, source => { PanSound(leechedNode, source); ZoomSound(source); });
        }
        private void onNodeWillDestroy(Node node)
        {
        }
        private void axonInvert(Axon axon)
        {
            AudioManager.Instance.Play(AudioClips.Invert, source => { PanSound(axon, source); ZoomSound(source); });
        }
        private void nodeDidUpgrade(Node node)
        {
            AudioManager.Instance.Play(AudioClips.Upgrade, source => { PanSound(node, source); ZoomSound(source); });
        }
        private void nodeDidBurst(Node node)
        {
            AudioManager.Instance.Play(AudioClips.Burst, source => { PanSound(node, source); ZoomSound(source); });
        }
        private void nodeDidAnchor(Node node)
        {
            AudioManager.Instance.Play(AudioClips.AxonAnchor, source => { PanSound(node, source); ZoomSound(source); });
        }
        /// <summary>
        /// Zoom-based volume is 1 - n², where n is OrthoSize over 90 for action sounds and over 20
        /// otherwise, clamped to 0..1. OrthoSize 45 gives an action volume of 0.75, with a floor of
        /// 0.25 when zoomed far out. OrthoSize 10 gives a transport volume of 0.75, which falls to
        /// 0 at 20 and beyond.
        /// </summary>
        private float GetVolume(bool actionSound)
        {
            float n = actionSound ? Mathf.Clamp01((ViewportController.Instance.OrthoSize / 90f)) : Mathf.Clamp01(ViewportController.Instance.OrthoSize / 20f);
            return Mathf.Max(actionSound ? 0.25f : 0, 1 - n * n);
        }
        /// <summary>
        /// extra is added before the clamp, so a sweep offset can push the pan to either edge but
        /// not past it.
        /// </summary>
        private void PanSound(BaseUnit unit, AudioSource source, float extra = 0f)
        {
            float pan = ViewportController.Instance.PanValue(unit.Position);
            source.panStereo = Mathf.Clamp(pan + extra, -1, 1);
        }
        private void ZoomSound(AudioSource source)
        {
            source.volume = GetVolume(true);
        }
        /// <summary>
        /// Volume is 0.75 * mul * clamp01(v² - c²), with v from GetVolume(false) and c the
        /// off-center value. At OrthoSize 10, v² = 0.5625; a point with c = 0.5 gives 0.3125, then
        /// 0.234 after the 0.75 factor, so sounds fade toward the screen edges.
        /// </summary>
        private void ZoomTransportSound(Vector2 position, AudioSource source, float mul = 1f)
        {
            float pan = ViewportController.Instance.PanValue(position);
            source.panStereo = Mathf.Clamp(pan, -1, 1);
            float offCenter = ViewportController.Instance.OffCenterValue(position);
            offCenter *= offCenter;
            var volume = GetVolume(false);
            source.volume = 0.75f * (mul * Mathf.Clamp01(volume * volume - offCenter));
        }
        // new transport that plays 1-2 sources instead of a bajillion
        public void DoTransport()
        {
            // controller is null once releaseController has run, and session is cleared with it,
            // so the query below could not run.
            if (controller == null)
                return;
            Vector2 position = Vector2.zero;
            int sourceCount = 0;
            AudioSource source = AudioManager.Instance.TransportSource;

            Vector2 burstingPosition = Vector2.zero;
            int burstingSourceCount = 0;
            AudioSource burstingSource = AudioManager.Instance.BurstSource;
            // At OrthoSize 20 or more nothing is counted, so both looping sources fade out;
            // GetVolume(false) would make them silent there anyway.
            if (ViewportController.Instance.OrthoSize < 20)
            {
                foreach (var unit in session.UnitManager.Query.BaseUnitsInDoubleViewport(unit => unit.IsLeeching || unit.IsBursting))
                {
                    ViewportController.Instance.PanValueBothAxes(unit.Position);
                    // Units that burst while transporting feed the fast burst source; leeching
                    // units, and bursting ones that are not transporting, feed the normal
                    // transport source.
                    if (unit.IsBurstingAndTransporting)
                    {
                        burstingPosition += unit.Position;
                        burstingSourceCount++;
                    }
                    else
                    {
                        position += unit.Position;
                        sourceCount++;
                    }
                }
            }
            if (burstingSourceCount > 0)
            {
                // Each source plays from the average position of its units: units at (0,0) and
                // (4,2) put the sound at (2,1) for panning and off-center volume.
                burstingPosition /= (float)burstingSourceCount;
                if (!burstingSource.isPlaying)
                    burstingSource.Play();
                ZoomTransportSound(burstingPosition, burstingSource);
            }
            else
            {
                if (burstingSource.isPlaying)
                    StartCoroutine(SmoothStop(burstingSource));
            }
            if (sourceCount > 0)
            {
                position /= (float)sourceCount;
                if (!source.isPlaying)
                    source.Play();
                // The normal transport sound is halved while the burst source is also playing.
                ZoomTransportSound(position, source, burstingSourceCount > 0 ? 0.5f : 1f);
            }
            else
            {
                if (source.isPlaying)
                    StartCoroutine(SmoothStop(source));
            }
        }
        /// <summary>
        /// Fades linearly from the current volume to 0 over 0.1 seconds, one step per frame, then
        /// stops the source.
        /// </summary>
        private IEnumerator SmoothStop(AudioSource source)
        {
            float t = 0;
            float d = 0.1f;
            float startVol = source.volume;
            while (t < d)
            {
                t += Time.deltaTime;
                source.volume = Mathf.Lerp(startVol, 0, t / d);
                yield return null;
            }
            source.Stop();
        }
        private void Update()
        {
            // Throttles DoTransport to about once every 0.15 seconds, since it queries the units
            // in the doubled viewport.
            if (Time.time - lastTransportTime > 0.15f)
            {
                lastTransportTime = Time.time;
                DoTransport();
            }
            if (spawnHandle != null)
            {
                DoSpawn();
            }
        }
    }
}
