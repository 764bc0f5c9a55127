// Tests of the game model: a Session with its UnitManager, controllers and units from the prefabs (no network).
using System;
using System.Linq;
using Network;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Joins the "PlayerLoop" collection with NetworkTests, so xUnit never runs the two classes in
/// parallel on the shared player loop, engine singletons and pools.
/// </summary>
[Collection("PlayerLoop")]
public class ModelTests : IDisposable
{
    /// <summary>
    /// Each test gets a fresh session, built in the constructor and destroyed in Dispose, so units
    /// from one test are gone before the next.
    /// </summary>
    readonly Session session;
    readonly UnitManager units;
    /// <summary>
    /// The default player for most tests; helpers and tests add more controllers to the same
    /// session where a second fungi is needed.
    /// </summary>
    readonly RemoteClientController controller;

    public ModelTests()
    {
        // Another test class may have reset the engine, which destroys the prefabs and the pooled units.
        if (PrefabManager.Instance == null || ViewportController.Instance == null) TestScene.Client();
        // Exceptions thrown inside frames then fail the test instead of being swallowed; Dispose
        // turns this off again.
        PlayerLoop.RethrowExceptions = true;
        var preset = TestScene.OpenPreset();
        // Fog and random powerups are off so nothing hides or adds units; powerups the tests need
        // are spawned explicitly.
        preset.ModOptions.Fog = false;
        preset.ModOptions.HasPowerups = false;
        preset.ModOptions.AllowDetach = true;
        // Tests rely on this value: every node made by New starts with 300 energy, as the asserts
        // on a.Energy show.
        preset.ModOptions.NewNodeEnergy = 300;
        session = Session.Create(preset);
        units = session.UnitManager;
        controller = NewController();
    }

    public void Dispose()
    {
        // Destroy only takes effect at the end of a frame, so the next line runs a frame to finish
        // the teardown before the loop goes back to swallowing exceptions.
        Object.Destroy(session.gameObject);
        PlayerLoop.RunFrame(0.15f);
        PlayerLoop.RethrowExceptions = false;
    }

    RemoteClientController NewController()
    {
        // The name "p" plus the controller count keeps names distinct when a test adds several
        // controllers.
        var c = RemoteClientController.CreateNew("p" + session.Controllers.Count, Color.red, session.NewControllerKey, session);
        session.AddController(c);
        return c;
    }

    Node Spawn(FungiController c, float x, float y, int energy = 1000)
    {
        // Both keys come fresh from the unit manager; the fungi's first node, its root, is
        // returned.
        return c.ExecuteSpawnFungi(new Vector2(x, y), energy, Color.red, units.NewKey, units.NewKey).Nodes[0];
    }

    Node New(Node origin, float x, float y)
    {
        // The SpawnHandle turns a target point into New spawn options from origin; the request's
        // NewNodeKey then finds the created node. With origin at (0.5, 0) and target (5.5, 0) the
        // distance is 5, which ModsFormulas prices at 125 energy.
        var options = new SpawnHandle(origin, false, session).New(new Vector2(x, y));
        return units.AllNodes[origin.Fungi.Controller.RequestSpawnOptions(options).NewNodeKey];
    }

    static void Frames(int n)
    {
        // Each frame advances 0.15 s of game time.
        for (int i = 0; i < n; i++) PlayerLoop.RunFrame(0.15f);
    }

    [Fact]
    public void SpawnFungi_RegistersItsRootNode()
    {
        var root = Spawn(controller, 10, 0);

        Assert.Same(root.Fungi, units.AllFungi[root.Fungi.Key]);
        Assert.Same(root, units.AllNodes[root.Key]);
        Assert.Equal(1000, root.Energy);
        // The query point is 0.5 away from the root, inside the given radius, so the root is the
        // closest selectable unit.
        Assert.Same(root, units.Query.ClosestSelectableUnit(new Vector2(10.5f, 0), 1.7249999f));
        // This controller already owns a fungi, so a second spawn returns null.
        Assert.Null(controller.ExecuteSpawnFungi(Vector2.zero, 1000, Color.red, units.NewKey, units.NewKey));
    }

    [Fact]
    public void Drag_PreviewsAndSpawnsThroughTheInputSpawnHandle()
    {
        var local = FungiLocalInputController.Create("me", Color.blue, session, session.NewControllerKey);
        session.AddController(local);
        try
        {
            // One frame lets the new local controller spawn its fungi before its root is read.
            Frames(1);
            var root = local.Fungi.Nodes[0];
            // The unit vector from the root toward the world origin; the drag start is 3 and the
            // target 5 along it.
            var inward = -root.Position.normalized;
            var target = root.Position + 5 * inward;
            local.OnNodeDragStart(root, root.Position + 3 * inward, false);
            var handle = local.CurrentSpawnHandle;
            Assert.Equal(SpawnOptions.SpawnTypes.New, handle.FinishMethod);
            local.OnNodeDrag(root, target);
            // Dragging moves only the handle's virtual node; the real node is created on drag end.
            Assert.Equal(target, handle.SpawnVirtualNode.Position);
            Assert.True(root.IsSpawning);

            local.OnNodeDragEnd(root, target, true);
            Assert.Null(local.CurrentSpawnHandle);
            Assert.Equal(2, local.Fungi.Nodes.Count);
            Assert.Equal(target, local.Fungi.Nodes[1].Position);
            Frames(1);
            // The virtual preview node is returned to its pool one frame after the drag ends.
            Assert.True(handle.SpawnVirtualNode.IsInPool);
        }
        finally { Object.Destroy(local.gameObject); }
    }

    [Fact]
    public void SpawnOptions_GrowByNewNodeMergeAndLeech()
    {
        var root = Spawn(controller, 0.5f, 0);
        var a = New(root, 5.5f, 0);
        var b = New(root, 0.5f, 5);
        // Each New from the root costs it 125, the energy ModsFormulas gives for a distance of 5:
        // 1000 - 125 - 125 = 750.
        Assert.Equal(1000 - 125 - 125, root.Energy);
        Assert.Equal(300, a.Energy);
        Assert.Same(root, a.Axons[0].From);

        // Merging a with b adds a third axon beside root–a and root–b, paid from a's energy.
        var merge = new SpawnHandle(a, false, session).Merge(b);
        controller.RequestSpawnOptions(merge);
        Assert.Equal(3, root.Fungi.Axons.Count);
        Assert.Equal(300 - merge.TotalPureEnergy, a.Energy);

        var food = units.SpawnFood(new Vector2(-4.5f, 0), 500);
        // A leech is a new node attached to the food, reached through the spawn result's
        // NewNodeKey.
        var leech = units.AllNodes[controller.RequestSpawnOptions(new SpawnHandle(root, false, session).Leech(food)).NewNodeKey];
        Assert.Same(food, leech.LeechingFrom);
        Assert.Same(leech, food.LeechedBy);
        // The leech's axon points to the root, the direction in which
        // EnergyMovesPerTickAlongAxonsAndLeeches sees leeched energy arrive.
        Assert.Same(root, leech.Axons[0].To);
    }

    [Fact]
    public void InvertAndDetachAxon()
    {
        var root = Spawn(controller, 0.5f, 0);
        var a = New(root, 5.5f, 0);
        var axon = a.Axons[0];

        // Inverting swaps the ends: the axon made as root→a now runs a→root.
        Assert.True(controller.RequestInvertAxon(axon));
        Assert.Same(a, axon.From);
        Assert.Same(root, axon.To);

        Assert.True(controller.RequestDetachAxon(axon));
        // Detaching removes the axon from the manager, the fungi and the node at once; its return
        // to the pool takes a few frames.
        Assert.False(units.AllAxons.ContainsKey(axon.Key));
        Assert.Empty(root.Fungi.Axons);
        Assert.Empty(a.Axons);
        Frames(5);
        Assert.True(axon.IsInPool);
    }

    [Fact]
    public void UpgradeRangeAndBurst()
    {
        var root = Spawn(controller, 0.5f, 0);
        // Burst fails while the root has no axon to send energy along.
        Assert.False(controller.RequestBurst(root));
        Assert.True(controller.RequestUpgradeNodeRange(root));
        Assert.Equal(1, root.RangeLevel);
        // Upgrading from range level 0 to 1 takes 250 of the root's 1000 energy.
        Assert.Equal(750, root.Energy);

        var a = New(root, 5.5f, 0);
        Assert.True(controller.RequestBurst(root));
        Assert.True(root.IsBursting);
        a.Axons[0].FixedUpdate();
        // One tick of the bursting axon moves 48 on top of a's initial 300, the figure
        // ModsFormulas asserts for BurstRate(100).
        Assert.Equal(300 + 48, a.Energy);
    }

    [Fact]
    public void Anchor_HandsEnergyBackAndFreezes()
    {
        var root = Spawn(controller, 0.5f, 0);
        var a = New(root, 5.5f, 0);
        var b = New(a, 10.5f, 0);
        // a sits between root and b, so it cannot be anchored; b, a leaf, can.
        Assert.False(controller.RequestAnchor(a));

        Assert.True(controller.RequestAnchor(b));
        Assert.True(b.IsAnchor);
        Assert.Equal(0, b.Energy);
        // Anchoring hands b's 300 back to a, which had paid 125 for b: 300 - 125 + 300 = 475, that
        // is 600 - 125.
        Assert.Equal(600 - 125, a.Energy);
        Assert.Equal(7, a.Balance);
        Assert.Equal(1, b.StraightBalance);
        b.Axons[0].FixedUpdate();
        // An anchor keeps 0 energy: a tick of its axon moves nothing into it.
        Assert.Equal(0, b.Energy);
    }

    [Fact]
    public void Anchor_EachGroupOfARootTakesItsOwnRootsBalance()
    {
        var root = Spawn(controller, 0.5f, 0);
        var a1 = New(root, 5.5f, 0);
        var a2 = New(root, 0.5f, 5);
        var fed = New(root, 0.5f, -5);
        Assert.True(controller.RequestAnchor(a1) && controller.RequestAnchor(a2));
        // The server's merge links a1 with the fed node too; a2 is held by the root alone, which gives more than it gets.
        var link = new RemoteSpawnOptions { FungiKey = root.Fungi.Key, SpawnType = SpawnOptions.SpawnTypes.Merge, OriginKey = a1.Key, TargetKey = fed.Key, TargetUnitPureEnergy = fed.Energy, NewAxonKey = units.NewKey };
        // The remote merge is executed directly, as if echoed by a server, to build the grouping
        // the test needs.
        Assert.True(controller.ExecuteSpawnOptions(link));

        // The balances are read after a further spawn from the root.
        New(root, -4.5f, 0);
        Assert.Equal(1, a1.StraightBalance);
        Assert.Equal(-1, a2.StraightBalance);
    }

    [Fact]
    public void Powerup_TravelsAlongTheAxonAndEngages()
    {
        var root = Spawn(controller, 0.5f, 0);
        var a = New(root, 5.5f, 0);
        var powerup = units.SpawnPowerup(new Vector2(0.5f, -4), Powerups.PowerupTypes.AutoLeech);
        controller.RequestSpawnOptions(new SpawnHandle(root, false, session).GrabPU(powerup));
        Assert.Equal(Powerup.PowerupState.Travelling, powerup.State);

        // After 12 ticks along the root→a axon the powerup is between the two nodes, at x from 2
        // to 4.
        for (int i = 0; i < 12; i++) powerup.FixedUpdate();
        // The query finds the travelling powerup where it is now, not where its travel began.
        Assert.InRange(powerup.Position.x, 2f, 4f);
        Assert.Same(powerup, units.Query.ClosestSelectableUnit(powerup.Position, 1f));
        // 25 ticks in all bring it to a, which then holds it.
        for (int i = 0; i < 13; i++) powerup.FixedUpdate();
        Assert.Equal(Powerup.PowerupState.Arrived, powerup.State);
        Assert.Same(powerup, a.HoldingPowerup);

        // The true flag spends the held powerup on this spawn, and the remote options built from
        // it carry that along, so the new node engages it.
        var options = new SpawnHandle(a, true, session).New(new Vector2(5.5f, 5));
        var remote = RemoteSpawnOptions.FromRegular(options, units.NewKey, units.NewKey);
        Assert.True(controller.ExecuteSpawnOptions(remote));
        var engaged = units.AllNodes[remote.NewNodeKey];
        Assert.Equal(Powerup.PowerupState.Engaged, powerup.State);
        Assert.Equal(Powerups.PowerupTypes.AutoLeech, engaged.EngagedPowerupType);
        Assert.False(a.IsHoldingPowerup);

        var food = units.SpawnFood(new Vector2(9.5f, 5), 500);
        // The food 4 away from the node with the engaged AutoLeech is leeched after one powerup
        // tick.
        powerup.FixedUpdate();
        Assert.True(food.IsLeeched);

        // All units go back to their pools at once, as on a full resync: the pooled node forgets the powerup.
        units.ReturnAllToPool();
        Assert.True(engaged.IsInPool);
        Assert.False(engaged.IsEngagingPowerup);
    }

    [Fact]
    public void Kill_ReturnsTheUnitsToTheirPools()
    {
        // Counted first because other tests share the pools; the checks are relative to this
        // count.
        var inUse = Pool.Pools.NodePool.InUseCount;
        var root = Spawn(controller, 0.5f, 0);
        var a = New(root, 5.5f, 0);
        Assert.Equal(inUse + 2, Pool.Pools.NodePool.InUseCount);

        Assert.True(controller.RequestKill());
        // Kill unregisters nodes and axons at once; the fungi goes only after some frames.
        Assert.Empty(units.AllNodes);
        Assert.Empty(units.AllAxons);
        Frames(10);
        Assert.Empty(units.AllFungi);
        Assert.Null(controller.Fungi);
        Assert.True(root.IsInPool && a.IsInPool);
    }

    [Fact]
    public void StatsSampler_AfterMigrate_FollowsOnlyTheNewFungi()
    {
        var old = Spawn(controller, 0.5f, 0);
        var sampler = FungiStatsSampler.Create(old.Fungi);
        // The sampler is moved to a second player's fungi before the old one grows and dies.
        sampler.Migrate(Spawn(NewController(), -20, 0).Fungi);
        New(old, 5.5f, 0);
        Assert.True(controller.RequestKill());
        // 40 frames of 0.15 s make 6 s, past the 5 s after which a further sample is taken.
        Frames(40);

        // The old fungi's new node is not counted, since it grows after the migration.
        Assert.Equal(0, sampler.CellsSpawned);
        // Samples of the old and the new fungi at once, and one of the new fungi 5 s later.
        Assert.Equal(3, sampler.GetGraphOnce().Length);
        Object.Destroy(sampler.gameObject);
    }

    [Fact]
    public void EnergyMovesPerTickAlongAxonsAndLeeches()
    {
        var root = Spawn(controller, 0.5f, 0);
        var a = New(root, 5.5f, 0);
        // The new node a draws 7 per tick from the root along their axon.
        Assert.Equal(-7, root.Balance);
        Assert.Equal(7, a.Balance);
        a.Axons[0].FixedUpdate();
        // The root had 1000 - 125 = 875 after paying for a; one tick moves 7 of it into a's 300.
        Assert.Equal(875 - 7, root.Energy);
        Assert.Equal(307, a.Energy);

        var food = units.SpawnFood(new Vector2(-4.5f, 0), 500);
        var leech = units.AllNodes[controller.RequestSpawnOptions(new SpawnHandle(root, false, session).Leech(food)).NewNodeKey];
        int before = root.Energy;
        leech.Axons[0].FixedUpdate();
        // One tick of the leech's axon takes 18 from the food and adds it to the root.
        Assert.Equal(500 - 18, food.Energy);
        Assert.Equal(before + 18, root.Energy);

        var lonely = Spawn(NewController(), -20, 0, 5);
        // A node spawned with 5 energy reaches 0 in one tick and is removed.
        lonely.FixedUpdate();
        Assert.Equal(0, lonely.Energy);
        Assert.False(units.AllNodes.ContainsKey(lonely.Key));
    }

    [Fact]
    public void SpawnOptions_CostAndRejections()
    {
        var root = Spawn(controller, 0.5f, 0);
        var handle = new SpawnHandle(root, false, session);
        var options = handle.New(new Vector2(5.5f, 0));
        // The cost is 125 for a distance of 5 minus the 300 the new node gets.
        Assert.Equal(125 - 300, options.Cost);
        // A handle gives options only once; a second New on it returns null.
        Assert.Null(handle.New(new Vector2(5.5f, 0)));
        // A distance of 9 is past the 8 that ModsFormulas gives EnergyToDistance for 1000 energy,
        // so it is refused; a distance of 1 is refused too.
        Assert.Null(new SpawnHandle(root, false, session).New(new Vector2(9.5f, 0)));
        Assert.Null(new SpawnHandle(root, false, session).New(new Vector2(1.5f, 0)));
    }

    [Fact]
    public void RemoteSpawns_FromANodeThatDied_FailWithoutThrowing()
    {
        var root = Spawn(controller, 0.5f, 0);
        var a = New(root, 5.5f, 0);
        var food = units.SpawnFood(new Vector2(10.5f, 0), 500);
        var powerup = units.SpawnPowerup(new Vector2(-10, -10), Powerups.PowerupTypes.AutoLeech);
        // Both remote options are built while a is alive; a is then destroyed, so they refer to a
        // dead origin.
        var leech = RemoteSpawnOptions.FromRegular(new SpawnHandle(a, false, session).Leech(food), units.NewKey, units.NewKey);
        var grow = RemoteSpawnOptions.FromRegular(new SpawnHandle(a, false, session).New(new Vector2(5.5f, 5)), units.NewKey, units.NewKey);
        grow.EngagedPowerupKey = powerup.Key;
        a.SmoothDestroy();

        Assert.False(controller.ExecuteSpawnOptions(leech));
        Assert.False(food.IsLeeched);
        Assert.False(controller.ExecuteSpawnOptions(grow));
        // The failed grow must leave the powerup it named untouched.
        Assert.Equal(Powerup.PowerupState.Free, powerup.State);
    }

    [Fact]
    public void ChangeColor_BeforeTheFirstSpawn_IsTakenByTheSpawn()
    {
        Color told = Color.clear;
        controller.OnColorChange += c => told = c;
        Assert.True(controller.RequestChangeColor(10, 20, 30));
        // The channels given as bytes reach the event as the equivalent Color with full alpha.
        Assert.Equal((Color)new Color32(10, 20, 30, 255), told);
        Assert.Equal(told, controller.RequestSpawnFungi().Color);
    }

    [Fact]
    public void Crossings_BlockSpawnsAndCutOwnAnchors()
    {
        var root = Spawn(controller, 0.5f, 0);
        var a = New(root, 5.5f, 0);
        var axon = a.Axons[0];
        var enemy = Spawn(NewController(), 3, -6);
        // The vertical segment from the enemy crosses the root–a axon at (3, 0), and only that
        // axon.
        Assert.Equal(new[] { axon.Key }, units.Query.GetAllCrossings(new Vector2(3, -6), new Vector2(3, 1.5f)).ToArray());
        Assert.True(units.Query.AxonIntersection(new Vector2(3, -6), new Vector2(3, 1.5f), enemy.Fungi.Key));
        // The crossing also blocks the enemy from spawning along that segment.
        Assert.Null(new SpawnHandle(enemy, false, session).New(new Vector2(3, 1.5f)));

        Assert.True(controller.RequestAnchor(a));
        // Once a is an anchor its axon no longer blocks its own fungi.
        Assert.False(units.Query.AxonIntersection(new Vector2(3, -6), new Vector2(3, 1.5f), root.Fungi.Key));
        var b = New(root, 3, -3.5f);
        // The axon from b, from (3, -3.5) to (3, 3.5), crosses the anchor's axon, which is cut,
        // and the anchor goes back to its pool.
        New(b, 3, 3.5f);
        Assert.False(units.AllAxons.ContainsKey(axon.Key));
        Assert.True(a.IsReturningToPoolOrInPool);
    }

    [Fact]
    public void ModsFormulas()
    {
        // A default mods message, so these values are the formulas' defaults.
        var mods = new Mods(new Commands.ModOptionsMsg());
        Assert.Equal(125, mods.DistanceToEnergy(5, 0));
        Assert.Equal(60, mods.LongDistanceToEnergy(10, 0));
        Assert.Equal(8, mods.EnergyToDistance(1000, 0));
        Assert.Equal(4, mods.EnergyToDistance(100, 0));
        Assert.Equal(1000, mods.RangeUpgradeCost(2));
        Assert.Equal(75, mods.BurstRate(1000));
        Assert.Equal(48, mods.BurstRate(100));
        Assert.Equal(250 + 500 + 250, mods.TotalCostForDistance(10, 0));
    }

    [Fact]
    public void Terrain_SamplesPointsAndLines()
    {
        var terrain = session.Terrain;
        // A point 30 along each axis is on terrain and one 60 along x is not; the line at y = 0
        // from -40 to 40 is valid, the one from the origin to (0, 70) is not.
        Assert.True(terrain.TerrainData.SamplePoint(new Vector2(30, 30)));
        Assert.False(terrain.TerrainData.SamplePoint(new Vector2(60, 0)));
        Assert.True(terrain.ValidateLineSegment(new Vector2(-40, 0), new Vector2(40, 0)));
        Assert.False(terrain.ValidateLineSegment(new Vector2(0, 0), new Vector2(0, 70)));
    }

    [Fact]
    public void TerrainData_BuildsItsMapAndFindsWhereTerrainReachesFarthest()
    {
        var data = new TerrainData(session.Terrain.TerrainData.GetOptionsMsg());
        Assert.NotNull(data.Map);
        // 10 inside the edge of the open disc, probes walking in from 30 away meet terrain farthest off when they point inward.
        int inward = Enumerable.Range(0, 40).Count(_ => data.RandomLikelyBlockedDirection(new Vector2(40, 0), 30).x < 0.1f);
        Assert.InRange(inward, 30, 40);
    }

    [Fact]
    public void TerrainGeneration_GrowsToTheAreaOfAllPlayers()
    {
        float progress = 0;
        TerrainData generated = null;
        // Ten players at 3000 area each; the callbacks keep the highest progress seen and the
        // result.
        TerrainGeneratorWrapper.WithoutUI(10, 3000, true, p => progress = Mathf.Max(progress, p), d => generated = d);
        Frames(70);
        Assert.InRange(progress, 0.9f, 1f);
        // The expected radius is that of a disc whose area is the zero-player area plus 10 × 3000,
        // compared to one decimal place.
        Assert.Equal(Mathf.Sqrt((TerrainData.ZeroPlayerArea + 10 * 3000) / Mathf.PI), generated.MaxRadius, 1);
    }

    [Fact]
    public void Pools_CountWhatIsInUse()
    {
        var pool = Pool.Pools.FoodPool;
        int free = pool.FreeCount, total = pool.TotalCount;
        var food = units.SpawnFood(new Vector2(3, 3), 100);
        Assert.Equal(free - 1, pool.FreeCount);
        Assert.Same(food, units.Query.ClosestUnit(new Vector2(3, 3), 2, out _));

        food.ReturnToPool();
        // A second return of a unit already in its pool changes no count.
        food.ReturnToPool();
        Assert.Equal(free, pool.FreeCount);
        Assert.Equal(total, pool.TotalCount);
        Assert.True(food.IsInPool);
        Assert.False(units.AllFood.ContainsKey(food.Key));
        Assert.Null(units.Query.ClosestUnit(new Vector2(3, 3), 2, out float distance));
        // With nothing found the out distance is the search radius, 2.
        Assert.Equal(2, distance);
    }

    [Fact]
    public void Distributor_RemovesFreeFoodAndOneClusterAtATime()
    {
        var root = Spawn(controller, 0.5f, 0);
        var leeched = units.SpawnFood(new Vector2(-4.5f, 0), 500);
        controller.RequestSpawnOptions(new SpawnHandle(root, false, session).Leech(leeched));
        units.SpawnFood(new Vector2(20, 20), 100);
        units.SpawnFood(new Vector2(-20, 20), 100);
        // Only free food is taken: one of the two 100-energy foods, not the leeched one.
        Assert.Equal(100, session.Distributor.RemoveRandomFood());
        Assert.False(leeched.IsReturningToPoolOrInPool);

        // Food every 5 units: any cluster range of 4 holds food, and a cluster holds at most a few.
        for (int x = -50; x <= 50; x += 5)
            for (int y = -50; y <= 50; y += 5)
                units.SpawnFood(new Vector2(x, y), 100);
        // A cluster removes 100 to 600 energy, between 1 and 6 of the 100-energy foods.
        Assert.InRange(session.Distributor.RemoveRandomCluster(), 100, 600);
    }
}
