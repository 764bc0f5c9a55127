using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Samples one fungi's calculated energy every five seconds for the end-of-game score graph and
/// counts spawned and leeched cells.
/// </summary>
public class FungiStatsSampler : MonoBehaviour {
    public const float SampleInterval = 5f;
    public const int FinalGraphMaxPoints = 100;

    bool isDestroyed = false;

    private Fungi fungi;
    private float startTime;
    private float endTime;

    List<int> rawScoreGraph = new List<int>();
    bool dead = false;

    public bool KillRequested
    {
        get;
        set;
    }
    public int TimeAlive
    {
        get
        {
            // Whole seconds, using real time rather than scaled game time.
            return Mathf.FloorToInt(dead ? endTime - startTime : Time.realtimeSinceStartup - startTime);
        }
    }

    public int MaxScore
    {
        get;
        private set;
    }


    Coroutine sampleRoutine;
    public static FungiStatsSampler Create(Fungi fungi)
    {
        GameObject go = new GameObject("ControllerStatsSampler");
        FungiStatsSampler sampler = go.AddComponent<FungiStatsSampler>();
        sampler.Init(fungi);
        return sampler;
    }
    void OnDestroy()
    {
        isDestroyed = true;
    }
    /// <summary>
    /// Moves sampling to a new fungi while keeping the old samples, the start time and the
    /// counters. The old fungi's events are no longer counted.
    /// </summary>
    public void Migrate(Fungi newFungi)
    {
        if (fungi != null)
        {
            fungi.WillDestroy -= onFungiWillDestroy;
            fungi.NodeDidSpawn -= onFungiDidSpawnNode;
        }
        fungi = newFungi;
        fungi.WillDestroy += onFungiWillDestroy;
        fungi.NodeDidSpawn += onFungiDidSpawnNode;

        dead = false;
        if (sampleRoutine != null)
        {
            StopCoroutine(sampleRoutine);
            sampleRoutine = null;
        }
        sampleRoutine = StartCoroutine(SampleRoutine());
    }
    void Init(Fungi fungi)
    {
        if (fungi == null)
        {
            Debug.LogError("Trying to init statsSampler with fungi = null");
        }
        this.fungi = fungi;
        startTime = Time.realtimeSinceStartup;
        fungi.WillDestroy += onFungiWillDestroy;
        fungi.NodeDidSpawn += onFungiDidSpawnNode;
        sampleRoutine = StartCoroutine(SampleRoutine());
    }

    private void onFungiWillDestroy(Fungi fungi)
    {
        Debug.Log("Stats sampler fungi will destroy");
        dead = true;
        endTime = Time.realtimeSinceStartup;

        this.fungi = null;
        // Coroutines can't be stopped on a destroyed component, so stopping is skipped in that
        // case.
        if (isDestroyed)
            return;
        if (sampleRoutine != null)
        {
            StopCoroutine(sampleRoutine);
            sampleRoutine = null;
        }
    }

    public int CellsLeeched { get; private set; }
    public int CellsSpawned { get; private set; }

    private void onFungiDidSpawnNode(Node node)
    {
        CellsSpawned++;
        if (node.IsLeeching)
        {
            CellsLeeched++;
        }
    }

    private IEnumerator SampleRoutine()
    {
        while (fungi != null && !dead)
        {
            int calcEnergy = fungi.GetCalculatedEnergy();
            this.MaxScore = Mathf.Max(this.MaxScore, calcEnergy);
            rawScoreGraph.Add(calcEnergy);
            yield return new WaitForSeconds(SampleInterval);
        }
    }

    /// <summary>
    /// Spreads at most 100 points evenly over the samples. For example, with 250 samples point i
    /// reads index floor(i*2.5). Each value is divided by MaxScore, so the peak is 1; with a
    /// MaxScore of 0 every point is 0. Samples are cleared afterwards, so a second call returns an
    /// empty array.
    /// </summary>
    public float[] GetGraphOnce()
    {
        int maxPoints = Mathf.Min(rawScoreGraph.Count, FinalGraphMaxPoints);

        float[] arr = new float[maxPoints];
        int len = rawScoreGraph.Count;
        for (int i = 0; i < maxPoints; i++)
        {
            int sampleIndex = Mathf.FloorToInt((float)i / maxPoints * len);

            arr[i] = this.MaxScore > 0 ? ((float)rawScoreGraph[sampleIndex] / this.MaxScore) : 0;
        }
        rawScoreGraph.Clear();
        return arr;
    }
}
