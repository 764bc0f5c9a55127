/*
 * Keeps one blob renderer for each bucket that is both on screen and not hidden by fog, taking
 * renderers from a shared pool and pairing them with buckets by index. Create builds the single
 * instance on a new GameObject and ends its lifetime when either the session or the fungi
 * controller is about to be destroyed, whichever comes first. Update rebuilds the visible bucket
 * list, grows or trims the renderer list to the same length, then passes each bucket to its
 * renderer.
 */
using System.Collections.Generic;
using UnityEngine;
using SuperGrid2D;

public class BlobManager : MonoBehaviour
{
    public static BlobManager Instance { get; private set; }

    public const float ComposeDistMul = 2f;

    Session session;
    BlobBucketManager bucketManager;
    FungiController controller;

    /// <summary>
    /// Logs an error and returns null while an instance exists. Instance is cleared only in
    /// OnDestroy, so a new manager can be created only after the old one is gone.
    /// </summary>
    public static BlobManager Create(Session session, FungiController controller)
    {
        if (Instance != null)
        {
            Debug.LogError("Only one blobmanagar can exist at a time!");
            return null;
        }

        var go = new GameObject("BlobManager");
        var manager = go.AddComponent<BlobManager>();

        manager.Init(session, controller);
        return manager;
    }

    void Init(Session session, FungiController controller)
    {
        this.session = session;
        this.controller = controller;
        this.bucketManager = session.UnitManager.Buckets;

        session.WillDestroy += onSessionWillDestroy;
        controller.WillDestroy += onControllerWillDestroy;

        Instance = this;
    }

    void onSessionWillDestroy(Session session)
    {
        Destroy(gameObject);
    }

    void onControllerWillDestroy(FungiController controller)
    {
        Destroy(gameObject);
    }

    bool isDestroyed = false;

    void OnDestroy()
    {
        // Keeps the teardown from running twice.
        if (isDestroyed) return;
        // Hands every pooled blob renderer back, including those still held in activeRenderers.
        Pool.Pools.BlobRendererPool.ReturnAll();

        isDestroyed = true;
        Instance = null;
        if (session != null)
            session.WillDestroy -= onSessionWillDestroy;
        if (controller != null)
            controller.WillDestroy -= onControllerWillDestroy;
    }

    public static bool ShowBoxes { get; set; }

    List<BlobRenderer> activeRenderers = new List<BlobRenderer>();
    List<BlobBucket> onScreen = new List<BlobBucket>();

    public int VisibleCount => activeRenderers.Count;
    public int Count => activeRenderers.Count;

    void Update()
    {
        onScreen.Clear();
        var screenRect = ViewportController.Instance.ScreenRect;
        // A bucket counts only if its conservative bounds overlap the screen rect and fog leaves
        // its conservative shape visible.
        onScreen.AddRange(bucketManager.conservativeGrid.All(
                ViewportController.Instance.ScreenRect,
                b => Util.Math.RectOverlaps(screenRect, b.ConservativeAABB)
                    && controller.Fog.IsVisible(b.ConservativeShape)
            ));



        // Assert that we have a renderer for each visible bucket
        if (onScreen.Count > activeRenderers.Count)
        {
            // Renderers do not stay with one bucket. Index i is paired with whichever bucket is
            // i-th this frame, and the renderer's cached state notices when that bucket differs
            // from last frame's.
            for (int i = activeRenderers.Count; i < onScreen.Count; i++)
            {
                var renderer = BlobRenderer.GetFromPool();
                activeRenderers.Add(renderer);
            }
        }
        else if (onScreen.Count < activeRenderers.Count)
        {
            // Trims from the end so the renderers that remain keep their indices.
            for (int i = activeRenderers.Count - 1; i >= onScreen.Count; i--)
            {
                activeRenderers[i].ReturnToPool();
                activeRenderers.RemoveAt(i);
            }
        }



        for (int i = 0; i < activeRenderers.Count; i++)
        {
            onScreen[i].MarkAsOnScreen();
            activeRenderers[i].UpdateByManager(onScreen[i], bucketManager);
        }
    }

    public void SetUseBlobSurface(bool use)
    {
        // Layer 0 is Unity's default layer.
        var layer = use ? GameConstants.BlobSurfaceLayer : 0;
        foreach (var renderer in activeRenderers)
            renderer.gameObject.layer = layer;
    }
}
