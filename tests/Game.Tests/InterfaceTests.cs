// Tests of the menus, the mobile and developer interface: flow, scene slides, theme, leaderboard row, dialogs, console, notifications, chat limit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Flow;
using Mobile;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[Collection("PlayerLoop")]
public class InterfaceTests : IDisposable
{
    /// <summary>
    /// Reaches private and static members alike; the tests use it to reset singletons and to read
    /// or set private state.
    /// </summary>
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    /// <summary>
    /// The environment's values before the test, put back in Dispose.
    /// </summary>
    readonly string prefs = Environment.GetEnvironmentVariable("GAME_PLAYERPREFS"), api = Environment.GetEnvironmentVariable("GAME_API_URL");
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own prefs file, which
    /// Dispose deletes.
    /// </summary>
    readonly string prefsFile = Path.Combine(Path.GetTempPath(), "interface-tests-prefs-" + Guid.NewGuid() + ".json");

    public InterfaceTests()
    {
        // Own player prefs, and a back end that refuses at once, so no request leaves the machine.
        Environment.SetEnvironmentVariable("GAME_PLAYERPREFS", prefsFile);
        Environment.SetEnvironmentVariable("GAME_API_URL", "http://127.0.0.1:1");
        // Clears frames and objects left by an earlier test in the PlayerLoop collection.
        PlayerLoop.Reset();
        SceneManager.Builders.Clear();
        // The game-over menu's progress graph is not built here; its drawing error is only logged.
        PlayerLoop.RethrowExceptions = false;
        InviteParams.Consume();
        Branch.LinkParameters = null;
        // Every mutable static field of SceneLoader goes back to its type's default (zero, false
        // or null), skipping constants and readonly fields, so a slide an earlier test left open
        // doesn't carry over.
        foreach (var f in typeof(SceneLoader).GetFields(Any)) if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
        // InTransition is a property, which the field loop doesn't set, so it is cleared on its
        // own.
        typeof(SceneLoader).GetProperty("InTransition").SetValue(null, false);
        // These singletons are emptied so the objects each test makes become the new instances.
        typeof(MenuContainer).GetField("_instance", Any).SetValue(null, null);
        typeof(Loading).GetField("_instance", Any).SetValue(null, null);
        typeof(MobileClient).GetProperty("Instance").SetValue(null, null);
        typeof(BranchManager).GetProperty("Instance").SetValue(null, null);
        // The menu container scene is built with all its fields wired through Make, before its
        // Awake runs.
        SceneManager.Builders["MobileMenuContainer"] = () => Make<MenuContainer>("MenuContainer", m =>
        {
            m.gameObject.AddComponent<RectTransform>();
            m.ContainerGO = new GameObject("Container");
            m.TopGO = new GameObject("Top", typeof(RectTransform));
            m.BottomGO = new GameObject("Bottom", typeof(RectTransform));
            m.ContentGO = new GameObject("Content", typeof(RectTransform));
            m.HamburgerGO = new GameObject("Hamburger");
            m.BackGO = new GameObject("Back");
            m.LocationText = new GameObject("Location").AddComponent<TMP_Text>();
            m.CanvasGroup = m.gameObject.AddComponent<CanvasGroup>();
        });
    }

    public void Dispose()
    {
        // FlowManager silences the log for the mobile flavour.
        Debug.unityLogger.logEnabled = true;
        PlayerLoop.Reset();
        SceneManager.Builders.Clear();
        File.Delete(prefsFile);
        Environment.SetEnvironmentVariable("GAME_PLAYERPREFS", prefs);
        Environment.SetEnvironmentVariable("GAME_API_URL", api);
    }

    /// <summary>Adds T to a new object while it is inactive, lets wire set its fields, then activates it (Awake runs).</summary>
    static T Make<T>(string name, Action<T> wire = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        // wire may be null; the object is activated either way.
        wire?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    static void Run(float seconds)
    {
        // Steps fixed 1/60 s frames while elapsed time is below seconds, about seconds × 60 frames
        // rounded up; float accumulation can add one more.
        for (float t = 0; t < seconds; t += 1 / 60f) PlayerLoop.RunFrame(1 / 60f);
    }

    /// <summary>
    /// A text component on a fresh object with no parent.
    /// </summary>
    static TMP_Text Text() => new GameObject("Text").AddComponent<TMP_Text>();

    /// <summary>The mobile flavour's scene: loading overlay, MobileClient and FlowManager, with the main menu as a scene.</summary>
    static GameSessionWrapper StartMobile()
    {
        PlayerPrefs.SetInt("MobileChat", 0);
        // Builds a one-entry list of Region named eu by reflection and puts it in
        // RegionRetreiver's cache, so no region request is needed; the queue named eu in the
        // no-invitation test comes from here.
        var region = Activator.CreateInstance(typeof(Monolith.GameLiftClientAPI.GetRegionsResponse.Region));
        region.GetType().GetField("name").SetValue(region, "eu");
        var regions = Activator.CreateInstance(typeof(List<>).MakeGenericType(region.GetType()));
        regions.GetType().GetMethod("Add").Invoke(regions, new[] { region });
        typeof(RegionRetreiver).GetField("cachedRegions", Any).SetValue(null, regions);
        SceneManager.Builders["MobileMainMenu"] = () => Make<MainMenu>("MainMenu", m =>
        {
            m.gameObject.AddComponent<RectTransform>();
            m.UsernameInputField = new GameObject("Name").AddComponent<InputField>();
            m.NoAdsGO = new GameObject("NoAds");
            var hof = new GameObject("Hof");
            // The hall-of-fame object stays inactive; the invitation test still reads its
            // ErrorMsgText.
            hof.SetActive(false);
            m.hof = hof.AddComponent<MobileHOF>();
            m.hof.ContentParent = new GameObject("Rows").transform;
            m.hof.ErrorMsgText = Text();
        });
        Make<Loading>("Loading", l => l.canvasGroup = l.gameObject.AddComponent<CanvasGroup>());
        Make<MobileChatButton>("Chat");
        var client = Make<MobileClient>("MobileClient", c =>
        {
            c.HamburgerGO = new GameObject("Hamburger");
            c.Zoomer = Make<MobileZoomerButton>("Zoomer", z => z.Dragger = Make<MobileZoomerDragger>("Dragger"));
        });
        // Started after the client, so an invitation it brings finds the client's session wrapper.
        Make<BranchManager>("Branch");
        // FlowManager is handed the client made above.
        Make<FlowManager>("Flow", f => f.MobileClient = client);
        // Lets start-up finish; PlayAs then expects the main menu to be open with no slide
        // running.
        Run(1.5f);
        // The client's private session wrapper, on which the tests check the started game's name,
        // queue and room.
        return (GameSessionWrapper)typeof(MobileClient).GetField("container", Any).GetValue(client);
    }

    static void PlayAs(string name)
    {
        // The click needs an open main menu and no scene transition in progress.
        Assert.True(MainMenu.IsOpen);
        Assert.False(SceneLoader.InTransition);
        MainMenu.Instance.UsernameInputField.text = name;
        MainMenu.Instance.OnPlayButtonClick();
    }

    [Fact]
    public void MainMenuPlay_StartsTheGameWithTheSavedNameOnTheInvitationsQueue_AndUsesTheInvitationOnce()
    {
        // Set before StartMobile, so the BranchManager it starts finds this invitation.
        Branch.LinkParameters = new Dictionary<string, object> { ["Playername"] = "bob", ["QueueName"] = "friends", ["RoomId"] = "room7" };
        var container = StartMobile();
        Assert.True(InviteParams.HasInvite);
        // The invitation is shown through the hall of fame's error text, which names the inviting
        // player.
        Assert.Contains("bob", MainMenu.Instance.hof.ErrorMsgText.text);

        PlayAs("ann");

        Assert.Equal("ann", GameOptions.Native_GetLastUsedPlayername());
        // The invitation is used up by this one start.
        Assert.False(InviteParams.HasInvite);
        Assert.True(SceneLoader.InTransition);
        // After the slide, the container holds the name from the field and the queue and room from
        // the invitation.
        Run(0.4f);
        Assert.Equal("ann", container.PlayerData.PlayerName);
        Assert.Equal("friends", container.QueueName);
        Assert.Equal("room7", container.RoomId);
    }

    [Fact]
    public void MainMenuPlay_WithoutInvitation_UsesTheCurrentRegionsQueue()
    {
        var container = StartMobile();

        PlayAs("cy");
        Run(0.4f);

        Assert.Equal("cy", container.PlayerData.PlayerName);
        // With no invitation, the queue is the cached region's name and no room is set.
        Assert.Equal("eu", container.QueueName);
        Assert.Null(container.RoomId);
    }

    [Fact]
    public void SceneLoader_IsInTransitionUntilTheSlideEnds_AndUnloadsThePreviousMenu()
    {
        MenuContainer.LoadOnce();
        // One frame lets the menu container finish starting before scenes slide into it.
        PlayerLoop.RunFrame(1 / 60f);
        foreach (var name in new[] { "A", "B" })
            SceneManager.Builders[name] = () => new GameObject(name, typeof(RectTransform));
        var calls = new List<string>();

        // The first callback runs a frame after the call, when A already exists; the second runs
        // once the slide ends, receiving the loaded scene.
        SceneLoader.LoadScene("A", true, false, () => calls.Add("load " + (GameObject.Find("A") != null)), s => calls.Add("loaded " + s.name));
        Assert.True(SceneLoader.InTransition);
        PlayerLoop.RunFrame(1 / 60f);
        Assert.Equal(new[] { "load True" }, calls);
        Run(SceneLoader.SlideTime + 0.1f);
        Assert.Equal(new[] { "load True", "loaded A" }, calls);
        Assert.False(SceneLoader.InTransition);

        // Loading B must unload A once its slide ends.
        SceneLoader.LoadScene("B", false, true, null, null);
        Run(SceneLoader.SlideTime + 0.1f);
        Assert.Null(GameObject.Find("A"));
        Assert.NotNull(GameObject.Find("B"));

        // Closing the last scene starts a slide of its own and removes B when the slide ends.
        SceneLoader.CloseLastScene(true, false);
        Assert.True(SceneLoader.InTransition);
        Run(SceneLoader.SlideTime + 0.1f);
        Assert.False(SceneLoader.InTransition);
        Assert.Null(GameObject.Find("B"));
    }

    [Fact]
    public void Theme_NewCoreColourReachesARegisteredButton_UntilItIsDestroyed()
    {
        var caption = Text();
        var button = Make<TextButton>("Button", b => caption.transform.SetParent(b.transform));

        // The caption, a child of the registered button, takes the new core colour at once.
        Theme.CoreColor = Color.red;
        Assert.Equal(Color.red, caption.color);
        button.SetIsGray(true);
        Assert.Equal(Theme.ButtonGrayColor, caption.color);
        button.SetIsGray(false);
        Object.Destroy(button.gameObject);
        // One frame lets the deferred Destroy run, so the button is unregistered before the next
        // colour change.
        PlayerLoop.RunFrame(1 / 60f);
        Theme.CoreColor = Color.blue;
        Assert.Equal(Color.red, caption.color);
    }

    [Fact]
    public void InSessionMenu_BackgroundIsOutlinedInTheLineColour()
    {
        var menu = Make<InSessionMenu>("Menu", m =>
        {
            m.BackgroundImage = new GameObject("Background").AddComponent<Image>();
            // One toggle serves all five fields; its On and Off texts are wired before its Awake.
            m.SoundToggle = m.MagnifierToggle = m.QualityToggle = m.BatterySaveToggle = m.ChatToggle = Make<OnOffToggle>("Toggle", t => { t.OnText = Text(); t.OffText = Text(); });
        });

        // A texel of the outline, halfway up the left edge.
        var texture = menu.BackgroundImage.sprite.texture;
        // Texel at row height / 2, column 1, with 4 bytes per texel; for a 16×16 texture this is
        // (8 × 16 + 1) × 4 = 516.
        int at = (texture.height / 2 * texture.width + 1) * 4;
        Color32 line = Theme.LineColor;
        Assert.Equal(new[] { line.r, line.g, line.b, line.a }, texture.GetRawTextureData()[at..(at + 4)]);
    }

    [Fact]
    public void MobileButtons_ADuplicateDestroyedInAwakeLeavesTheFirstInPlace()
    {
        var joystick = Make<MobileJoystick>("Joystick", j => { j.gameObject.AddComponent<RectTransform>(); j.image = new GameObject("Image").AddComponent<Image>(); });
        var zoomer = Make<MobileZoomerButton>("Zoomer", z => z.Dragger = Make<MobileZoomerDragger>("Dragger"));
        var dragger = zoomer.Dragger;

        // The copies get none of the first ones' fields wired; the test passes only if the first
        // instances stay registered.
        Make<MobileJoystick>("Joystick 2");
        Make<MobileZoomerButton>("Zoomer 2");
        Make<MobileZoomerDragger>("Dragger 2");
        // One frame lets deferred destroys run before the first joystick is used.
        PlayerLoop.RunFrame(1 / 60f);
        // The surviving joystick still answers a drag, which sets IsActing.
        joystick.OnBeginDrag(new UnityEngine.EventSystems.PointerEventData(null));

        Assert.True(MobileJoystick.IsActing);
        Assert.Same(zoomer, MobileZoomerButton.Instance);
        Assert.Same(dragger, MobileZoomerDragger.Instance);
    }

    [Fact]
    public void InputFieldLayouts_GiveTheSelectedFieldTheCoreColour()
    {
        // Set before the layouts exist, so their Awake sees green.
        Theme.CoreColor = Color.green;

        var field = Make<InputFieldLayout>("Field", l =>
        {
            l.InputField = l.gameObject.AddComponent<TMP_InputField>();
            // Each layout gets two text children, for the TMP and the legacy UI field alike.
            for (int i = 0; i < 2; i++) Text().transform.SetParent(l.transform);
        });
        var legacy = Make<InputFieldLayout2>("Legacy", l =>
        {
            l.InputField = l.gameObject.AddComponent<InputField>();
            for (int i = 0; i < 2; i++) new GameObject("Text").AddComponent<Text>().transform.SetParent(l.transform);
        });

        Assert.Equal(Color.green, field.InputField.colors.selectedColor);
        Assert.Equal(Color.green, legacy.InputField.colors.selectedColor);
    }

    [Fact]
    public void LeaderboardRow_ShowsRankNameAndEnergyInThePlayersColour()
    {
        var row = Make<MobileLeaderboardEntry>("Row", r => { r.RankText = Text(); r.NameText = Text(); r.EnergyText = Text(); });
        // Deactivated first, so the check on activeSelf shows that Set reactivates the row.
        row.gameObject.SetActive(false);

        // The rank shown, 7, is the second argument, not the 4 inside the entry.
        row.Set(new MobileLeaderboard.Entry("ann", 12345, Color.green, 4, true), 7);

        Assert.True(row.gameObject.activeSelf);
        Assert.Equal("7.", row.RankText.text);
        Assert.Equal("ann", row.NameText.text);
        Assert.Equal("12,345", row.EnergyText.text);
        Assert.Equal(Color.green, row.EnergyText.color);
    }

    [Fact]
    public void GameOverMenu_ShowsRankScoreAndTimeAliveFormatted()
    {
        MenuContainer.LoadOnce();
        SceneManager.Builders["MobileGameOverMenu"] = () => Make<GameOverMenu>("GameOver", g =>
        {
            g.TopPositionText = Text(); g.BestScoreText = Text(); g.TimeAliveText = Text();
            g.CellsSpawnedText = Text(); g.CellsLeechedText = Text(); g.RewardedRespawnText = Text();
            g.RewardedRespawnButtonGO = new GameObject("Rewarded");
            g.RewardedRespawnSpacerGO = new GameObject("Spacer");
            g.Scrollrect = new GameObject("Scroll").AddComponent<ScrollRect>();
        });
        var stats = Make<FungiStatsSampler>("Stats");
        // MaxScore, dead and endTime are private state of the sampler, set by reflection.
        typeof(FungiStatsSampler).GetProperty("MaxScore").SetValue(stats, 1234567);
        typeof(FungiStatsSampler).GetField("dead", Any).SetValue(stats, true);
        typeof(FungiStatsSampler).GetField("endTime", Any).SetValue(stats, 3609.5f);

        // Position 3 is shown as #3 once the slide has opened the menu.
        GameOverMenu.Open(stats, 3, false, false, r => { });
        Run(SceneLoader.SlideTime + 0.1f);

        var menu = (GameOverMenu)typeof(GameOverMenu).GetField("_instance", Any).GetValue(null);
        Assert.Equal("#3", menu.TopPositionText.text);
        Assert.Equal("1,234,567", menu.BestScoreText.text);
        // 3609.5 s is 1 h 0 min 9 s; the half second is dropped.
        Assert.Equal("1:00:09", menu.TimeAliveText.text);
    }

    [Fact]
    public void DirectConnectDialog_ReportsTheAddressWithThePlayersNameAndItself()
    {
        // The name saved here is what the dialog's player result must carry.
        GameOptions.NativeSetLastUsedPlayername("dee");
        UI.SimpleNetworkDialog.SimpleNetworkDialogResult result = null;
        var dialog = UI.SimpleNetworkDialog.Open(r => result = r);
        var connect = new SimpleClientDirectConnectTab.SimpleClientDirectConnectResult { Address = "127.0.0.1", Port = 7777, RecoverControllerKey = -1 };

        // The IMGUI stand-in never clicks "Connect", so the tab's callback is called as its button would.
        typeof(UI.SimpleNetworkDialog).GetMethod("report", Any).Invoke(dialog, new object[] { UI.SimpleNetworkDialog.SimpleNetworkDialogResult.NetworkTypes.DirectClient, connect });

        Assert.Same(dialog, result.Window);
        Assert.Equal(UI.SimpleNetworkDialog.SimpleNetworkDialogResult.NetworkTypes.DirectClient, result.Action);
        Assert.Same(connect, result.directClientResult);
        Assert.Equal("dee", result.playerResult.PlayerName);
    }

    class DeveloperGame : NetworkGameWithUI
    {
        public UI.SimpleDialog[] OpenConnectingDialogs(string body, string title)
        {
            // The subclass only exposes the protected dialogs the base class opens.
            OpenClientCancelDialog(body, title, () => { });
            OpenServerCancelDialog(body, title, () => { });
            return new[] { clientDialog, serverDialog };
        }
    }

    [Fact]
    public void DeveloperConnectingDialogs_ShowTheTitleAsTitleAndTheBodyAsBody()
    {
        var dialogs = new GameObject("Game").AddComponent<DeveloperGame>().OpenConnectingDialogs("Connecting to 127.0.0.1:7777", "Direct connect");

        // The tuple compares title and body in one assertion for both dialogs.
        Assert.All(dialogs, d => Assert.Equal(("Direct connect", "Connecting to 127.0.0.1:7777"), (d.TitleText, d.BodyText)));
    }

    [Fact]
    public void ConsoleCommandList_PutsDebugOnItsOwnLine_AndNamesCommandsItAnswers()
    {
        var console = new Console(null);

        // The command list comes one entry per line, so whole lines are matched.
        var lines = console.Command("?", false).Split('\n');

        Assert.Contains("debug - Toggle debug", lines);
        Assert.Contains("modpresetdir? - Get preset directory", lines);
        // The answer to the command is the directory itself, with nothing around it.
        Assert.Equal(ModPresetManager.CustomPresetDirectory, console.Command("modpresetdir?", false));
    }

    [Fact]
    public void LeechNotification_NamesTheLeecherByPlayerName()
    {
        TestScene.Client();
        var preset = new ModPreset();
        preset.ModOptions.LeechNotifications = true;
        // Zero distribution targets for energy, powerups and triangles.
        preset.DistOptions.targetEnergyPerFungi = 0;
        preset.DistOptions.powerupsPerPlayer = 0;
        preset.DistOptions.targetTrianglesPerFungi = 0;
        var session = Session.Create(preset);
        var me = FungiLocalInputController.Create("ann", Color.red, session, session.NewControllerKey);
        session.AddController(me);
        PlayerLoop.RunFrame(1 / 60f);
        var mine = me.Fungi.Nodes[0];
        var bob = Network.RemoteClientController.CreateNew("bob", Color.blue, session.NewControllerKey, session);
        session.AddController(bob);
        // Bob's fungi spawns 5 units to the right of my first node with 1000 energy, using two
        // fresh unit keys.
        var root = bob.ExecuteSpawnFungi(mine.Position + new Vector2(5, 0), 1000, Color.blue, session.UnitManager.NewKey, session.UnitManager.NewKey).Nodes[0];

        // Bob's root leeches from my node; with LeechNotifications on, a notification must name
        // him.
        bob.RequestSpawnOptions(new SpawnHandle(root, false, session).Leech(mine));

        // The notification list is private; its last entry is the newest.
        var notifications = (System.Collections.IList)typeof(SimpleNotifications).GetField("Notifications", Any).GetValue(SimpleNotifications.Instance);
        var message = ((SimpleNotifications.Notification)notifications[notifications.Count - 1]).Message;
        Assert.Contains("<b>bob</b>", message);
        Assert.Contains("is leeching from", message);
    }

    [Fact]
    public void DeveloperOverlays_ADuplicateRemovesItselfAndLeavesTheFirstInPlace()
    {
        // A static flag, so a value left by an earlier test is cleared before Instance is used.
        typeof(UI.SimpleLayout).GetField("isDestroyed", Any).SetValue(null, false);
        var notifications = SimpleNotifications.Instance;
        var layout = UI.SimpleLayout.Instance;
        var log = new GameObject("LogToFile").AddComponent<LogToFile>();

        new GameObject("Copy").AddComponent<SimpleNotifications>();
        new GameObject("Copy").AddComponent<UI.SimpleLayout>();
        new GameObject("Copy").AddComponent<LogToFile>();
        // One frame lets the copies' removal take effect before the instances are compared.
        PlayerLoop.RunFrame(1 / 60f);

        Assert.Same(notifications, SimpleNotifications.Instance);
        Assert.Same(layout, UI.SimpleLayout.Instance);
        Assert.Same(log, LogToFile.Instance);
    }

    [Fact]
    public void WebTip_ReportsANewTextOfTheSameLength()
    {
        TestScene.Reset();
        WebStart.Create();
        var session = Session.Create(TestScene.OpenPreset());
        var bob = Network.RemoteClientController.CreateNew("bob", Color.blue, session.NewControllerKey, session);
        session.AddController(bob);
        var node = bob.ExecuteSpawnFungi(Vector2.zero, 1000, Color.blue, session.UnitManager.NewKey, session.UnitManager.NewKey).Nodes[0];
        int changes = 0;
        var tip = IngameTipWeb.Create(IngameTip.IngameTipType.FirstNode, node, () => changes++);
        // Half a second lets the tip settle; changes it reported while starting are then
        // discarded.
        Run(0.5f);
        changes = 0;

        // Per the test's name, the new text has the same length as the old, yet exactly one change
        // is reported.
        tip.UpdateText("Drop me");
        PlayerLoop.RunFrame(1 / 60f);

        Assert.Equal(1, changes);
    }

    /// <summary>A local session and its player's controller, with the fungi it asked for.</summary>
    static FungiLocalInputController LocalPlayer(Session session)
    {
        var me = FungiLocalInputController.Create("ann", Color.red, session, session.NewControllerKey);
        session.AddController(me);
        PlayerLoop.RunFrame(1 / 60f);
        // One frame lets the session give the controller its fungi, so Nodes[0] is its root.
        return me;
    }

    [Fact]
    public void BlockedInput_RightClickOnAnOwnedAnchorDetachesNothing()
    {
        TestScene.Client();
        var preset = TestScene.OpenPreset();
        preset.ModOptions.AllowDetach = true;
        preset.ModOptions.NewNodeEnergy = 300;
        var session = Session.Create(preset);
        var me = LocalPlayer(session);
        var root = me.Fungi.Nodes[0];
        // Towards the arena's centre, which the root may lie anywhere round.
        Node New(Node origin, float x) => session.UnitManager.AllNodes[me.RequestSpawnOptions(new SpawnHandle(origin, false, session).New(root.Position - root.Position.normalized * x)).NewNodeKey];
        // A chain root, node at 5, node at 10, so the anchor is two steps from the root.
        var anchor = New(New(root, 5), 10);
        Assert.True(me.RequestAnchor(anchor));

        session.SetBlock(true);
        // While the session is blocked, the right click leaves the anchor's one axon in place.
        me.OnNodeRightMouseDown(anchor);
        Assert.Single(anchor.Axons);
        session.SetBlock(false);
        // Unblocked, the same click detaches it and the axon list empties.
        me.OnNodeRightMouseDown(anchor);
        Assert.Empty(anchor.Axons);
    }

    class TouchSession : Session
    {
        /// <summary>
        /// Makes the controller read touches instead of the mouse.
        /// </summary>
        public override bool UseTouchInput => true;
        public static TouchSession Open(ModPreset preset)
        {
            var session = new GameObject("Session").AddComponent<TouchSession>();
            session.Initialize(preset);
            return session;
        }
    }

    [Fact]
    public void TouchDrag_CanceledByTheSystem_EndsWithoutSpawning()
    {
        TestScene.Client();
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        var me = LocalPlayer(TouchSession.Open(TestScene.OpenPreset()));
        var root = me.Fungi.Nodes[0];
        void Touch(TouchPhase phase, float x)
        {
            // A single touch at the screen position of a point x world units right of the root.
            Input.touches = new[] { new Touch { phase = phase, position = Camera.main.WorldToScreenPoint(root.Position + new Vector2(x, 0)) } };
            PlayerLoop.RunFrame(1 / 60f);
        }
        Run(0.5f);

        Touch(TouchPhase.Began, 0);
        Touch(TouchPhase.Moved, 2);
        // The drag has begun a spawn handle.
        Assert.NotNull(me.CurrentSpawnHandle);
        Touch(TouchPhase.Canceled, 2);
        // The touch list is emptied after the cancel, so later frames see no touch.
        Input.touches = new Touch[0];
        Run(0.2f);

        // The cancel ends the drag with no handle left and no node spawned.
        Assert.Null(me.CurrentSpawnHandle);
        Assert.Single(me.Fungi.Nodes);
    }

    class RecordingConnection : NetworkConnection
    {
        public int Sent;
        /// <summary>
        /// Counts each message and reports success without sending anything.
        /// </summary>
        public override bool Send(short msgType, MessageBase msg) { Sent++; return true; }
    }

    [Fact]
    public void Chat_AfterTwoMessagesIsTooChattyForFiveSeconds()
    {
        var container = GameSessionWrapper.Create();
        var go = new GameObject("Player");
        // The player object stays inactive; its connection and the container's controller are set
        // by reflection.
        go.SetActive(false);
        var player = go.AddComponent<Network.RemoteClientPlayerController>();
        var connection = new RecordingConnection();
        typeof(Network.RemoteClientPlayerController).GetField("connection", Any).SetValue(player, connection);
        typeof(GameSessionWrapper).GetProperty("myController", Any).SetValue(container, player);
        PlayerLoop.RunFrame(1 / 60f);

        Assert.True(container.Chat("hi"));
        Assert.True(container.Chat("there"));
        // After two messages the third is refused, and the blank one is refused as well, sending
        // nothing.
        Assert.False(container.Chat("again"));
        Assert.False(container.Chat("   "));
        Assert.Equal(2, connection.Sent);
        // Just over five seconds later a message is accepted again and goes out as the third send.
        Run(5.1f);
        Assert.True(container.Chat("again"));
        Assert.Equal(3, connection.Sent);
    }

    [Fact]
    public void InviteParams_LinkWithoutRoomClearsTheEarlierInvitation()
    {
        // Sets up an invitation, so the next call has one to clear.
        InviteParams.Test();
        Assert.True(InviteParams.HasInvite);

        // A link with no RoomId clears the invitation and its queue too.
        InviteParams.Set(new Dictionary<string, string> { ["Playername"] = "bob", ["QueueName"] = "q" });

        Assert.False(InviteParams.HasInvite);
        Assert.Null(InviteParams.QueueName);
    }

    [Fact]
    public void MenuContainer_ShowsInSessionOnlyAtGameOver()
    {
        MenuContainer.LoadOnce();
        PlayerLoop.RunFrame(1 / 60f);
        var container = Object.FindObjectOfType<MenuContainer>().ContainerGO;

        MenuContainer.InSession = true;
        // Entering a session hides the container; game over shows it again, and leaving the
        // session keeps it shown.
        Assert.False(container.activeSelf);
        MenuContainer.InGameOver = true;
        Assert.True(container.activeSelf);
        MenuContainer.InGameOver = false;
        MenuContainer.InSession = false;
        Assert.True(container.activeSelf);
    }
}
