// Tests of the rendering part: fog visibility and discovery, renderer grow-in and pooling, blob buckets, replaced render resources,
// camera, view locks, drag input and spawn range teardown; the frame-rate measure.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Xunit makes a new instance for each test and disposes it afterwards, so every test starts from a
/// reset loop. Tests in the same collection run one after another, never in parallel.
/// </summary>
[Collection("PlayerLoop")]
public class RenderTests : System.IDisposable
{
    /// <summary>Leaves no local controller or fog behind for the tests that follow.</summary>
    public void Dispose() => PlayerLoop.Reset();

    /// <summary>A plain local session whose web page shows the interface (no IMGUI dialogs needed).</summary>
    class WebSession : Session
    {
        public override bool WebUI => true;
        public static WebSession Make()
        {
            // The session is a component on its own object, so destroying that object ends the
            // session.
            var session = new GameObject("Session").AddComponent<WebSession>();
            // No food or powerups are handed out, so only the test's units are near the fungi.
            var preset = TestScene.OpenPreset();
            preset.DistOptions.powerupsPerPlayer = 0;
            preset.DistOptions.targetTrianglesPerFungi = 0;
            // The preset is changed before Initialize receives it, so the session starts with no
            // powerups and no food triangles.
            session.Initialize(preset);
            return session;
        }
    }

    class CountingDiscoverer : IDiscoverer
    {
        /// <summary>
        /// Maps a unit key to the number of OnDiscover calls for that unit. The first call stores
        /// 1, and each later call adds 1.
        /// </summary>
        public readonly Dictionary<int, int> Told = new Dictionary<int, int>();
        public void OnDiscover(BaseUnit unit) => Told[unit.Key] = Told.TryGetValue(unit.Key, out var n) ? n + 1 : 1;
    }

    static void Frames(int n)
    {
        // Each frame advances 1/30 s, so 30 frames make one second of game time. Tests turn
        // seconds into frames by multiplying by 30.
        for (int i = 0; i < n; i++) PlayerLoop.RunFrame(1f / 30f);
    }

    /// <summary>What a scene holds for a local game: camera with viewport controller, the unit prefabs, a session with fog and
    /// a local controller whose fungi starts at the origin.</summary>
    static (WebSession session, FungiLocalInputController controller) Scene()
    {
        TestScene.Client();
        var session = WebSession.Make();
        // The controller takes its key from the session before any fungi exist.
        var controller = FungiLocalInputController.Create("me", Color.red, session, session.NewControllerKey);
        // The fungi gets the session's spawn energy, and two fresh unit keys are drawn from the
        // unit manager.
        controller.ExecuteSpawnFungi(Vector2.zero, session.Mods.SpawnEnergy, Color.red, session.UnitManager.NewKey, session.UnitManager.NewKey);
        // Two frames run before the caller reads controller.Fungi.Nodes.
        Frames(2);
        return (session, controller);
    }

    [Fact]
    public void FogShowsUnitsInOwnRangeOnlyAndNoFogHackShowsAll()
    {
        var (session, controller) = Scene();
        var node = controller.Fungi.Nodes[0];
        float range = node.FogRange;
        // The view's half height is range + 10, so the far food at range + 4 lies inside the view,
        // and only fog can hide it.
        ViewportController.Instance.ScrollToImmediately(node.Position, range + 10);
        var near = session.UnitManager.SpawnFood(node.Position + new Vector2(2, 0), 5);
        var far = session.UnitManager.SpawnFood(node.Position + new Vector2(range + 4, 0), 5);
        Frames(30);

        Assert.True(near.SharedRenderer.Visible);
        Assert.False(far.SharedRenderer.Visible);
        // The fungi has a single node, so the fog draws one node.
        Assert.Equal(1, controller.Fog.RenderedNodes);

        controller.Fog.NoFogHack = true;
        // One frame after the hack is switched on is enough for the far food to show.
        Frames(1);
        Assert.True(far.SharedRenderer.Visible);
    }

    [Fact]
    public void FogTellsADiscovererOfAUnitOnce()
    {
        var (session, controller) = Scene();
        var node = controller.Fungi.Nodes[0];
        var food = session.UnitManager.SpawnFood(node.Position + new Vector2(1, 1), 5);
        var discoverer = new CountingDiscoverer();
        controller.Fog.BindDiscoverer(discoverer);
        // Both units stay in range for all 20 frames, yet each must be reported just once. The
        // node itself counts as a discovered unit.
        Frames(20);

        Assert.Equal(1, discoverer.Told[food.Key]);
        Assert.Equal(1, discoverer.Told[node.Key]);
    }

    [Fact]
    public void RendererGrowsInAndAReturnedUnitGoesToItsPoolAfterDestroyTime()
    {
        var (session, controller) = Scene();
        var food = session.UnitManager.SpawnFood(new Vector2(2, 0), 5);
        var renderer = (FoodCoreRenderer)food.SharedRenderer;
        Frames(3);
        // After 3 frames (0.1 s), the renderer is still growing: past zero, but under half size.
        Assert.InRange(renderer.SpawnScale, 0.001f, 0.5f);
        // The cast truncates, so one more frame is added. For example, a SpawnTime of 0.25 s gives
        // 7 + 1 = 8 frames.
        Frames((int)(renderer.SpawnTime * 30) + 1);
        Assert.Equal(1f, renderer.SpawnScale);

        // The free count is read before the destroy, so the return adds exactly one.
        int free = Pool.Pools.FoodPool.FreeCount;
        food.SmoothDestroy();
        // Three frames short of DestroyTime, the unit is still shrinking and not yet pooled.
        Frames((int)(renderer.DestroyTime * 30) - 3);
        Assert.False(food.IsInPool);
        Assert.InRange(renderer.SpawnScale, 0f, 0.5f);
        // Six more frames pass DestroyTime by three, which leaves time for the return to the pool.
        Frames(6);
        Assert.True(food.IsInPool);
        Assert.Equal(free + 1, Pool.Pools.FoodPool.FreeCount);
    }

    [Fact]
    public void BlobBucketsMergeNearbyNodesAndAnswerIsOnFungi()
    {
        var (session, controller) = Scene();
        var node = controller.Fungi.Nodes[0];
        // A second node is requested 2 units to the right of the first. Sixty frames give it two
        // seconds to appear.
        controller.RequestSpawnOptions(new SpawnHandle(node, false, session).New(node.Position + new Vector2(2, 0)));
        Frames(60);

        var buckets = session.UnitManager.Buckets;
        Assert.Equal(2, controller.Fungi.Nodes.Count);
        var own = new List<BlobBucket>();
        // Only buckets in the fungi's category are kept. Food or other categories in the grid are
        // ignored.
        foreach (BlobBucket bucket in buckets.conservativeGrid)
            if (bucket.CategoryKey == node.CategoryKey) own.Add(bucket);
        Assert.Single(own);
        // Both nodes are 2 units apart and fall in one bucket, which counts 2.
        Assert.Equal(2, own[0].Count);
        Assert.True(buckets.IsOnFungi(node.Position));
        // At the same point, passing the fungi's own key makes the answer false.
        Assert.False(buckets.IsOnFungi(node.Position, controller.Fungi.Key));
        Assert.False(buckets.IsOnFungi(node.Position + new Vector2(100, 100)));
    }

    [Fact]
    public void OffscreenBucketIsStillRecomputedAfterBestGraphicsLowersTheSplit()
    {
        var (session, controller) = Scene();
        // The food at (40, 40) lies off the view around the origin, so its bucket is offscreen.
        var food = session.UnitManager.SpawnFood(new Vector2(40, 40), 5);
        Frames(2);
        session.UnitManager.Buckets.SetBestGraphicsForCapture();
        food.SetEnergy(50);
        Frames(3);

        var masses = new List<int>();
        foreach (BlobBucket bucket in session.UnitManager.Buckets.conservativeGrid)
            if (bucket.CategoryKey == food.CategoryKey) masses.Add(bucket.totalMass);
        // Exactly one food bucket must exist, holding the new mass of 50 rather than the spawn
        // mass of 5.
        Assert.Equal(new[] { 50 }, masses);
    }

    [Fact]
    public void ReplacedBlobMaterialAndTerrainAndFogTexturesAreDestroyed()
    {
        var (session, controller) = Scene();
        var node = controller.Fungi.Nodes[0];
        var blob = Object.FindObjectOfType<BlobRenderer>();
        // Reading .material gives this renderer its own instance. Unity's == reports that instance
        // as null once it is destroyed.
        var material = blob.meshRenderer.material;
        controller.RequestSpawnOptions(new SpawnHandle(node, false, session).New(node.Position + new Vector2(2, 0)));
        Frames(60);
        Assert.True(material == null);

        var terrain = PetriTerrainRenderer.Instance;
        var texture = terrain.meshRenderer.material.mainTexture;
        // The old terrain texture must be destroyed after one frame, when Unity carries out
        // deferred destroys.
        terrain.applyMaterial();
        Frames(1);
        Assert.True(texture == null);
        texture = terrain.meshRenderer.material.mainTexture;
        var fogTexture = controller.Fog.GetComponent<MeshRenderer>().material.mainTexture;
        controller.Fog.applyMaterial();
        // Destroying the session must also take the second terrain texture and the replaced fog
        // texture with it.
        Object.Destroy(session.gameObject);
        Frames(2);
        Assert.True(texture == null);
        Assert.True(fogTexture == null);
    }

    [Fact]
    public void CameraMapsScreenToWorldAndBackAndZoomsWithinBounds()
    {
        Scene();
        var view = ViewportController.Instance;
        var center = new Vector2(10, 5);
        view.ScrollToImmediately(center, 14);

        // The top-right screen corner must map to BottomRight to three decimals.
        Vector2 corner = view.Camera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
        Assert.Equal(view.BottomRight.x, corner.x, 3);
        Assert.Equal(view.BottomRight.y, corner.y, 3);
        Vector2 back = view.Camera.WorldToScreenPoint(corner);
        Assert.Equal(Screen.width, back.x, 2);
        // An orthographic size of 14 is half the view height, so a full screen height spans 28
        // world units.
        Assert.Equal(28f, view.ScreenDeltaToWorldDelta(new Vector2(0, Screen.height)).y, 3);
        Assert.True(view.PointOnScreen(center));
        // Fifteen units up is beyond the half height of 14.
        Assert.False(view.PointOnScreen(center + new Vector2(0, 15)));

        // Zooming far in or far out clamps the size to MinOrthoSize or MaxOrthoSize.
        view.Zoom(0.1f, center);
        Assert.Equal(ViewportController.MinOrthoSize, view.OrthoSize);
        view.Zoom(1e9f, center);
        Assert.Equal(view.MaxOrthoSize, view.OrthoSize);
    }

    [Fact]
    public void ViewLockIsSavedByItsDigitAndApplied()
    {
        var (session, controller) = Scene();
        var view = ViewportController.Instance;
        view.ScrollToImmediately(new Vector2(4, -3), 20);
        int saved = -1;
        controller.ViewportHotkeys.OnSaveLock += n => saved = n;
        // The digit key is held for one frame and then released, which is enough for a save.
        Input.SetKey(KeyCode.Alpha3, true);
        Frames(1);
        Input.SetKey(KeyCode.Alpha3, false);
        Assert.Equal(3, saved);

        // The view is moved and resized first, so GotoLock must restore both the position and the
        // size.
        view.ScrollToImmediately(new Vector2(40, 40), 8);
        controller.ViewportHotkeys.GotoLock(3);
        Assert.Equal(new Vector2(4, -3), view.Position);
        Assert.Equal(20f, view.OrthoSize);
    }

    [Fact]
    public void DragFromOwnNodeIsReportedToTheControllerAsASpawnDrag()
    {
        var (session, controller) = Scene();
        var node = controller.Fungi.Nodes[0];
        var camera = ViewportController.Instance.Camera;
        InputSpawnHandle started = null;
        controller.OnSpawnStart += h => started = h;

        // The pointer rests on the node for three frames before the button goes down.
        Input.mousePosition = camera.WorldToScreenPoint(node.Position);
        Frames(3);
        Input.SetMouseButton(0, true);
        Frames(1);
        // Moving one world unit with the button held turns the press into a drag.
        Input.mousePosition = camera.WorldToScreenPoint(node.Position + new Vector2(1, 0));
        Frames(1);

        Assert.NotNull(started);
        Assert.Same(node, started.Origin);
        Assert.Same(started, controller.CurrentSpawnHandle);
    }

    [Fact]
    public void DestroyedSpawnRangeLeavesNoHandlerOnTheControllerOrTerrain()
    {
        var (session, controller) = Scene();
        var range = SpawnRange2.Instance;
        Object.Destroy(range.gameObject);
        Frames(1);

        // A null event has no invocation list, so an empty array stands in for it. A handler
        // belongs to the range when its Target is the range object.
        Assert.DoesNotContain(controller.OnOwnedNodeHoverStart_e?.GetInvocationList() ?? new System.Delegate[0], d => d.Target == (object)range);
        Assert.DoesNotContain(session.Terrain.OnMapReady?.GetInvocationList() ?? new System.Delegate[0], d => d.Target == (object)range);
    }

    [Fact]
    public void FrameRateIsMeasuredInRealTimeWhileTheGameIsPaused()
    {
        TestScene.Reset();
        // With timeScale at 0, game time stops. The measure must still see real frames of 1/30 s.
        Time.timeScale = 0;
        float fps = -1;
        GamePerformanceMeasurerer.Measure(1, f => fps = f);
        // Thirty-two frames are a little over the one second that 30 frames take, so the callback
        // has fired by the end, reporting about 30.
        Frames(32);
        Assert.InRange(fps, 29f, 31f);
    }
}
