// Stand-in for Unity's audio (AudioClip, AudioSource, AudioSettings): nothing is heard; a source plays on the engine clock until stopped or its clip ends.
using System;
namespace UnityEngine {
public class AudioClip : Object {
	// A blank placeholder: one second of silence.
	public float length => 1f;
}

public static class AudioSettings {
	public static double dspTime => Time.realtimeSinceStartup;
}

public class AudioSource : Behaviour {
	bool playing; float startTime; double startDsp, endDsp = double.MaxValue;
	public AudioClip clip { get; set; }
	public float volume { get; set; } = 1f;
	public float pitch { get; set; } = 1f;
	public float panStereo { get; set; }
	public bool loop { get; set; }
	float Position {
		get {
			float p = startTime + (float)(AudioSettings.dspTime - startDsp), len = clip?.length ?? 0f;
			return loop && len > 0f ? p % len : Math.Min(p, len);
		}
	}
	public bool isPlaying {
		get {
			double now = AudioSettings.dspTime;
			if (playing && (clip == null || now >= endDsp || (!loop && startTime + (now - startDsp) >= clip.length))) { playing = false; startTime = 0f; }
			return playing;
		}
	}
	public float time { get => playing ? Position : startTime; set { startTime = value; startDsp = AudioSettings.dspTime; } }
	public void Play() { playing = true; startDsp = AudioSettings.dspTime; endDsp = double.MaxValue; }
	public void Stop() { playing = false; startTime = 0f; }
	public void SetScheduledEndTime(double time) => endDsp = time;
}
}
