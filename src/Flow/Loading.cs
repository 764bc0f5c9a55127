/*
 * Manages one persistent loading overlay through static methods that fade its canvas group over
 * 0.33 s. The first instance survives scene loads and starts hidden, and any later instance
 * destroys itself. Closing deactivates the object only after the fade-out ends, and each new fade
 * stops the one before it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Flow
{
	public class Loading : MonoBehaviour
	{
		private static Loading _instance;

		public CanvasGroup canvasGroup;

		private Coroutine fadeRoutine;

		private void Awake()
		{
			if (_instance != null)
			{
				Debug.LogError("Multiple loaders present");
				Destroy(gameObject);
				return;
			}

			_instance = this;

			canvasGroup.alpha = 0;
			DontDestroyOnLoad(gameObject);
			gameObject.SetActive(false);
		}

		public static void Open()
		{
			_instance.open();
		}

		public static void Close()
		{
			_instance.close();
		}

		public static void OpenDuringMigrate()
		{
			_instance.open();
		}

		private void open()
		{
			gameObject.SetActive(true);

			Debug.Log("LOADING");

			if (fadeRoutine != null) StopCoroutine(fadeRoutine);
			fadeRoutine = StartCoroutine(Fade(1, () => { }, d: 0.33f));
		}

		private void close()
		{
			// An inactive overlay is already closed, and coroutines cannot start on an inactive
			// object, so close returns early.
			if (!gameObject.activeSelf)
			{
				Debug.Log("Loader already closed");
				return;
			}
			if (fadeRoutine != null) StopCoroutine(fadeRoutine);
			fadeRoutine = StartCoroutine(Fade(0, () => { gameObject.SetActive(false); }, d: 0.33f));
		}

		private IEnumerator Fade(float target, Action callback, float d = 0.33f)
		{
			float t = 0;
			// Each fade starts from the current alpha, so an interrupted fade continues from where
			// it stopped.
			var fadeBegin = canvasGroup.alpha;
			while(t < d)
			{
				t += Time.deltaTime;

				var tt = t / d;

				canvasGroup.alpha = Mathf.SmoothStep(fadeBegin, target, tt);

				yield return null;
			}

			canvasGroup.alpha = target;

			fadeRoutine = null;
			callback.Invoke();
		}
	}
}
