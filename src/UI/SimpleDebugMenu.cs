/*
 * Shows a debug panel inside SimpleLayout: the session name, a frame rate averaged over 20 frames
 * and, when the session has a blob pool, its visible count and the fog's rendered node count. The
 * panel destroys itself when the session raises WillDestroy.
 */
using UnityEngine;
using Network;

namespace UI
{

	public class SimpleDebugMenu : SimpleMenu
	{
		private bool isServer;

		private Session session;

		private bool isDestroyed;

		private const int fpsMeasureTicks = 20;
		private int fpsTicks;
		private float fpsAcc;
		private string fpsString = string.Empty;

		private const int aiMeasureTicks = 100;
		private int aiTicks;
		private float avgAiThinkTime;

		public static SimpleDebugMenu Create(Session session) {
			GameObject go = new GameObject("SimpleDebugWindow");
			SimpleDebugMenu menu = go.AddComponent<SimpleDebugMenu> ();
			menu.Init (session);
			return menu;
		}

		public void Destroy() {
			GameObject.Destroy (gameObject);
		}

		private void Init(Session session) {
			this.session = session;
			session.WillDestroy += onSessionWillDestroy;
		}

		private void onSessionWillDestroy (Session session) {
			GameObject.Destroy (gameObject);
			// Destroy takes effect at the end of the frame, so OnDrawGUI can still run before
			// then; this flag stops it reading the session.
			isDestroyed = true;
		}

		protected override void OnDestroy () {
			base.OnDestroy ();
			if (session != null) {
				session.WillDestroy -= onSessionWillDestroy;
			}
		}

		private void MeasureFPS() {
			// Example: 20 frames of 0.02 seconds each add up to 1000, and 1000 / 20 gives "FPS:
			// 50". Unscaled time keeps the number true when the time scale changes.
			fpsAcc += 1f / Time.unscaledDeltaTime;
			fpsTicks++;
			if (fpsTicks >= fpsMeasureTicks) {
				fpsString = "FPS: " + Mathf.FloorToInt (fpsAcc / fpsMeasureTicks);
				fpsTicks = 0;
				fpsAcc = 0f;
			}
		}

		private void MeasureAiThinkTime() {
		}

		private void Update() {
			MeasureFPS ();
			if (isServer) {
				MeasureAiThinkTime ();
			}
		}

		public override void OnDrawGUI() {
			if (isDestroyed) {
				return;
			}
			GUILayout.Label (session.name);
			GUILayout.Label (fpsString);
			if (isServer) {
				GUILayout.Label ("Ai time: " + avgAiThinkTime + " ms");
			} else {
				if (session.BlobPool != null) {
					GUILayout.Label ("B: " + session.BlobPool.VisibleCount + " F: " + Fog.InstanceOrStaticNoFog.RenderedNodes);
				}
			}
		}
	}
}
