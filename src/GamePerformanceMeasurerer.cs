using System;
using System.Collections;
using UnityEngine;

//an instance of this class measures frame rate
public class GamePerformanceMeasurerer : MonoBehaviour
{
    /// <summary>
    /// Creates a temporary object that reports average FPS after the duration, then destroys
    /// itself.
    /// </summary>
    public static GamePerformanceMeasurerer Measure(float duration, Action<float> callback) 
    {
        GameObject go = new GameObject("GamePerformanceMeasurerer");

        GamePerformanceMeasurerer measurer = go.AddComponent<GamePerformanceMeasurerer>();

        measurer.Init(duration, callback);

        return measurer;
    }

    void Init(float duration, Action<float> callback) 
    {
        StartCoroutine(measure(duration, callback));
    }

    IEnumerator measure(float d, Action<float> callback)
    {
        float t = 0;
        int frames = 0;
        while (t < d)
        {
            // Counts frames until the summed unscaled deltaTime reaches d, so t slightly overshoots
            // d. Example: 600 frames over 10.01 s gives about 59.9.
            t += Time.unscaledDeltaTime;
            frames++;
            yield return null;
        }

        // With d <= 0 the loop never runs and this divides 0 by 0, giving NaN.
        callback(frames/t);

        Destroy(gameObject);
    }
}
