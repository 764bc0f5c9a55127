/*
 * Connects a Unity scene to a browser page in both directions. The page calls the public methods
 * (StartGame, Respawn, Chat, the button hover and click handlers), and each subscribed session
 * event is turned into a JSBridge call that drives the page's UI. Start must run first: it creates
 * the session wrapper, subscribes the handlers and reports browser support, and StartGame then
 * fills in player data and calls Play once the client pools are initialised. The hover, spawn and
 * overview fields track what the page is showing: event handlers set and clear them, FixedUpdate
 * streams their live values, and onViewportChange re-sends screen positions when the camera moves.
 * A coroutine started on each spawn pushes leaderboard updates and records the best rank, which is
 * reported on death.
 */
using Monolith.GameLiftClientAPI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class WebClient : MonoBehaviour
{
    /// <summary>
    /// Created in Start. The page-facing methods dereference it without a null check, so they
    /// assume Start has already run.
    /// </summary>
    private GameSessionWrapper container;
    // if false, we should just abort instead of continuing loading!
    private bool supported;
    /// <summary>
    /// Another player's node under the cursor. It is set and cleared by the other-hover events and
    /// cleared on migration and session end.
    /// </summary>
    private Node hoveredOther;
    /// <summary>
    /// The player's own node under the cursor. The anchor, upgrade and burst hover and click
    /// methods forward only while this is set.
    /// </summary>
    private Node hoveredNode;
    /// <summary>
    /// Food under the cursor. While set, FixedUpdate sends its energy to the page.
    /// </summary>
    private Food hoveredFood;
    private Powerup hoveredPowerup;
    /// <summary>
    /// The active spawn drag. It is non-null only between onSpawnStart and onSpawnEnd, and while
    /// set FixedUpdate and onViewportChange keep the page's spawn popup current.
    /// </summary>
    private InputSpawnHandle spawn;
    /// <summary>
    /// True between onOverviewStart and onOverviewEnd, and reset when a session starts. While true,
    /// camera changes re-send the viewport hotkeys.
    /// </summary>
    private bool inOverview;
    /// <summary>
    /// The running LeaderboardUpdater, kept so a respawn or session end can stop it. The coroutine
    /// nulls it itself when it finishes.
    /// </summary>
    private Coroutine leaderboardUpdateRoutine;
    /// <summary>
    /// Best (lowest) leaderboard rank of the current life, sent with the game-over stats. It is -1
    /// until the first spawn. On spawn it is seeded with the controller count, then lowered with
    /// Mathf.Min on each update. For example, 12 controllers and ranks 7, 4, 9 leave 4.
    /// </summary>
    private int bestRank = -1;
    // Start is called before the first frame update
    void Start()
    {
        // Must come first, because every subscription below is made on this instance.
        container = GameSessionWrapper.Create();

        container.UsePolishedUI = true; // true for website

        // Error occured!
        container.OnError += onError;

        // Both Migrate Events
        container.OnBeginMigrate += onBeginMigrate;
        container.OnEndMigrateSuccess += onMigrateEndSuccess;

        // When the session starts, allowing us to get the FungiController
        container.OnSessionStarts += onSessionStarts;

        // Session ended (WE DIED)
        container.OnSessionEnds += onSessionEnds;
        container.OnPlayerStyleDataChanged += onPlayerStyleDataChanged;
        container.DidSpawnFungi += onSpawnFungi;

        // We died
        container.OnKill += onKill;
        container.OnSpawnStart += onSpawnStart;
        container.OnSpawnEnd += onSpawnEnd;
        // When you hover over one of your nodes
        container.OnNodeHoverStart += onNodeHoverStart;
        container.OnNodeHoverEnd += onNodeHoverEnd;
        // Food hover
        container.OnFoodHoverStart += onFoodHoverStart;
        container.OnFoodHoverEnd += onFoodHoverEnd;
        // Buttons
        container.OnChangeCursor += JSBridge.OnChangeCursor;
        // Other
        container.OnOtherNodeHoverStart += onOtherHoverStart;
        container.OnOtherNodeHoverEnd += onOtherHoverEnd;

        container.OnCheckmate += onCheckmate;

        // Overview
        container.OnOverviewStart += onOverviewStart;
        container.OnOverviewEnd += onOverviewEnd;
        container.OnSaveLock += onLockSave;
        container.OnMoveToLock += onLockJumpTo;

        container.OnChatMessageReceived += onChatMessageReceived;

        container.OnOtherEnteredGame += onOtherEnteredGame;
        container.OnOtherLeftGame += onOtherLeftGame;
        container.OnOtherFungiSpawned += onOtherFungiSpawned;
        container.OnOtherFungiKilled += onOtherFungiKilled;

        container.OnConsoleMessage += OnConsoleMessage;
        container.OnCantBurst += OnCantBurst;
        container.OnCantInvertAxon += OnCantInvertAxon;

        container.OnBursted += OnBursted;
        container.OnNodeRightMouseDown += OnNodeRightMouseDown;

        container.OnEnterHofEvent += onEnterHof;
        container.OnEligableHofEvent += onEligableHof;

        // Camera movement moves the on-screen positions of hovered objects and the spawn handle,
        // so the page popups are re-placed from here.
        ViewportController.Instance.OnChange += onViewportChange;

        // Stored so StartGame can refuse to start on an unsupported browser instead of loading.
        supported = Materials.SupportCheck();

        // Called last, after all the subscriptions above are in place, and carries the support
        // flag to the page.
        JSBridge.OnGameIsReady(supported);
    }

    /// <summary>
    /// Entry point from the page, taking a JSON string of start parameters. When the support check
    /// failed, only an error is sent and nothing else changes.
    /// </summary>
    public void StartGame(string jsWebClientParametersJSON)
    {
        if (!supported)
        {
            JSBridge.OnError("Unfortunately Fungi is not supported by this browser. Please update to a more modern browser.");
            return;
        }

        // JsonUtility fills only the fields whose names match; absent fields keep their defaults,
        // such as false for flags and null for strings.
        JSWebClientStartGameParameters jsWebClientParameters = JsonUtility.FromJson<JSWebClientStartGameParameters>(jsWebClientParametersJSON);

        // Null or empty names fall back to a fixed default so later notifications always have a
        // name to show.
        if (string.IsNullOrEmpty(jsWebClientParameters.PlayerName))
        {
            jsWebClientParameters.PlayerName = "Player";
        }

        // An empty access key is stored as null, so the string.IsNullOrEmpty test below is the
        // only thing that decides whether a key was given.
        container.PlayerData = new PlayerDataModel() { 
            PlayerName = jsWebClientParameters.PlayerName,
            AccessKey = !string.IsNullOrEmpty(jsWebClientParameters.AccessKey) ? jsWebClientParameters.AccessKey : null,
        };
        // Debug mode turns on either by the explicit flag or by any non-empty access key.
        container.DebugMode = jsWebClientParameters.DebugMode || !string.IsNullOrEmpty(container.PlayerData.AccessKey);
        container.FirstTime = jsWebClientParameters.FirstTime;
        container.RoomId = jsWebClientParameters.RoomId;
        container.QueueName = jsWebClientParameters.QueueName;

        container.DevelopmentBuild = jsWebClientParameters.DevelopmentBuild;

        // A development build overrides whatever queue the page sent with "dev" and re-enables
        // Unity logging.
        if (jsWebClientParameters.DevelopmentBuild)
        {
            container.QueueName = "dev";
            GameOptions.DEVELOPMENT_BUILD = true;

            Debug.unityLogger.logEnabled = true;

            Debug.Log("Development build set");
        }

        // The page is put into its loading state before the delayed pool setup begins.
        JSBridge.OnSessionLoading();

        // Play runs only inside the callback, so the pools are always initialised before the
        // session starts.
        StartCoroutine(loadClientPoolAfter(() =>
        {
            container.Play();
        }));
    }

    /// <summary>
    /// Waits a quarter second of scaled time, initialises the client pools, then invokes the
    /// callback. Swapping those last two steps would start Play before the pools exist.
    /// </summary>
    private IEnumerator loadClientPoolAfter(Action callback)
    {
        yield return new WaitForSeconds(0.25f);
        Pool.Pools.InitClientPools();
        callback.Invoke();
    }

    public void Respawn()
    {
        container.Respawn();
    }

    public void Kill()
    {
        container.Kill();
    }

    /// <summary>
    /// Like the upgrade and burst variants below, this forwards to the wrapper only while an own
    /// node is hovered. With nothing hovered the page's call is silently ignored.
    /// </summary>
    public void OnAnchorHoverStart()
    {
        if (hoveredNode != null)
        {
            container.OnAnchorHoverStart(hoveredNode);
        }
    }
    public void OnAnchorHoverEnd()
    {
        if (hoveredNode != null)
        {
            container.OnAnchorHoverEnd(hoveredNode);
        }
    }

    public void OnUpgradeHoverStart()
    {
        if (hoveredNode != null)
        {
            container.OnUpgradeHoverStart(hoveredNode);
        }
    }
    public void OnUpgradeHoverEnd()
    {
        if (hoveredNode != null)
        {
            container.OnUpgradeHoverEnd(hoveredNode);
        }
    }

    public void OnBurstHoverStart()
    {
        if (hoveredNode != null)
        {
            container.OnBurstHoverStart(hoveredNode);
        }
    }
    public void OnBurstHoverEnd()
    {
        if (hoveredNode != null)
        {
            container.OnBurstHoverEnd(hoveredNode);
        }
    }

    public void OnUpgradeButtonClick()
    {
        if (hoveredNode != null)
        {
            container.OnUpgradeButtonClick(hoveredNode);
        }
    }
    public void OnBurstButtonClick()
    {
        if (hoveredNode != null)
        {
            container.OnBurstButtonClick(hoveredNode);
        }
    }
    public void OnAnchorButtonClick()
    {
        if (hoveredNode != null)
        {
            container.OnAnchorButtonClick(hoveredNode);
        }
    }

    /// <summary>
    /// After the lock is removed, the refreshed hotkeys are sent so the page's list matches.
    /// Nothing is sent if the wrapper returns null.
    /// </summary>
    public void RemoveViewLock(int number)
    {
        container.RemoveViewLock(number);

        var viewportHotkeys = container.GetViewportHotkeys();
        if (viewportHotkeys != null)
        {
            JSBridge.OnViewUpdate(new JSViewUpdate(viewportHotkeys));
        }
    }

    public void SetBlock(int block)
    {
        // The page passes an int: 0 means false and any other value means true.
        container.SetBlock(block == 0 ? false : true);
    }

    public void GotoViewLock(int number)
    {
        container.GotoViewLock(number);
    }

    public void LeaveSession()
    {
        container.Leave();
    }

    public void Chat(string msg)
    {
        // Chat returns false when the wrapper rejects the message; the player then gets a gray
        // notification instead of the message being sent.
        if (!container.Chat(msg))
        {
            JSBridge.OnNotification(new JSNotification()
            {
                Message = "We think you're a little too chatty!",
                Color = Util.ColorHelper.ColorToHex(Color.gray),
            });
        }
    }

    /// <summary>
    /// Errors go both to the Unity log and to the page's error display.
    /// </summary>
    private void onError(string errorMsg)
    {
        Debug.LogError(errorMsg);
        JSBridge.OnError(errorMsg);
    }

    private void onBeginMigrate(Network.ClientMigrateInfo migrateInfo)
    {
        // The hovered units belong to the session that the migration ends.
        if (hoveredNode != null)
        {
            // Only the own-node hover has a page popup closed here. All three hover fields are
            // still nulled, so FixedUpdate stops streaming them.
            JSBridge.OnHoverEnd();
        }
        hoveredNode = null;
        hoveredOther = null;
        hoveredFood = null;
        JSBridge.OnMigrateStart();
    }

    private void OnIngameTipUpdate(JSBridge.OnIngameTipUpdateArgs args)
    {
        JSBridge.OnIngameTipUpdate(args);
    }

    private void onMigrateEndSuccess()
    {
        // The page leaves its migration state before the tip manager is rebuilt for the new
        // session's controller.
        JSBridge.OnMigrateEndSuccess();

        var mycontroller = container.GetMyController();
        if (mycontroller != null)
        {
            if (GameOptions.ShouldCreateTipManager)
            {
                // Same call as in onSessionStarts, except for the extra true argument.
                IngameTipManager.CreateWeb(mycontroller, container, OnIngameTipUpdate, true);
            }
        }
        else
        {
            Debug.Log("MyController is null");
        }
    }

    private void onSessionStarts(Network.NetworkClientSession session)
    {
        // Reset here so an overview from a previous session can't leave view updates streaming.
        inOverview = false;

        JSBridge.OnChangeStyle(container.GetMyController());
        JSBridge.OnSessionStarts(session);

        Debug.Log("OnEnteredGame");

        var mycontroller = container.GetMyController();
        if (mycontroller != null)
        {
            if (GameOptions.ShouldCreateTipManager)
            {
                IngameTipManager.CreateWeb(mycontroller, container, OnIngameTipUpdate);
            }
        }
        else
        {
            Debug.Log("MyController is null");
        }

        Debug.Log("TimesJoined: " + GameOptions.TimesJoined);

        // FPS is measured only for first-time players or in debug mode. First-timers are first set
        // with AdjustQuality(true).
        if (container.FirstTime || container.DebugMode)
        {
            if (container.FirstTime)
            {
                GameOptions.AdjustQuality(true);
            }

            // The callback receives the average FPS over GameConstants.FirstTimeMeasureSeconds.
            // Debug mode prints it rounded, so 29.6 shows as 30.
            GamePerformanceMeasurerer.Measure(GameConstants.FirstTimeMeasureSeconds, (float avgFps) => {

                if (container.DebugMode)
                {
                    OnConsoleMessage("Average FPS: " + Mathf.Round(avgFps), FungiLogger.LogType.Normal);
                }

                if (container.FirstTime)
                {
                    // A first-timer averaging below the threshold is switched with
                    // AdjustQuality(false), and the page is told through OnQualityChange(false).
                    if (avgFps < GameConstants.FirstTimeLowQualityTreshold)
                    {
                        GameOptions.AdjustQuality(false);
                        JSBridge.OnQualityChange(false);
                    }
                }
            });
        }
    }

    private void onPlayerStyleDataChanged( JSChangeStyleData data )
    {
        JSBridge.OnChangeStyle(data);
    }

    private void onChatMessageReceived(FungiController source, string msg)
    {
        // Uses the sender's Fungi colour, or black when the sender has no Fungi.
        var color = source.Fungi != null ? source.Fungi.Color : Color.black;
        JSBridge.OnNotification(new JSNotification()
        {
            NotificationType = JSNotification.Type.CHAT,
            From = source.PlayerName,
            Message = msg,
            Color = Util.ColorHelper.ColorToHex(color),
        });
    }

    private void onOtherEnteredGame(FungiController controller)
    {
    }

    private void onOtherLeftGame(FungiController controller)
    {
    }

    private void onOtherFungiKilled(Fungi fungi)
    {
        // Kills of AFK fungi produce no notification.
        if(fungi.AFK)
        {
            return;
        }
        JSBridge.OnNotification(new JSNotification()
        {
            NotificationType = JSNotification.Type.ALERT,
            From = fungi.PlayerName,
            Message = fungi.PlayerName + " has been defeated!",
            Color = Util.ColorHelper.ColorToHex(fungi.Color),
        });
    }

    private void onOtherFungiSpawned(FungiController controller, Fungi fungi)
    {
        JSBridge.OnNotification(new JSNotification()
        {
            NotificationType = JSNotification.Type.SPAWN,
            From = fungi.PlayerName,
            Message = fungi.PlayerName + " has spawned!",
            Color = Util.ColorHelper.ColorToHex(fungi.Color),
        });
    }

    /// <summary>
    /// AllTime chooses between the "all time" and "weekly" wording, and the message is tinted with
    /// the controller's colour.
    /// </summary>
    private void onEligableHof(Network.Commands.EligableForHallOfFameMessage msg)
    {
        JSBridge.OnNotification(new JSNotification()
        {
            Message = msg.Name + " has grown so large! Welcome to the " + (msg.AllTime ? "all time" : "weekly") + " hall of fame!",
            Color = Util.ColorHelper.ColorToHex(msg.ControllerColor),
        });
    }

    private void onEnterHof(Network.Commands.EnteredHallOfFameMessage msg)
    {
        // HofDataJSON is parsed into a HallOfFameResponse here, so the page receives structured
        // data rather than a raw string.
        JSBridge.OnEnterHof(new JSEnterHof()
        {
            Rank = msg.Rank,
            AllTime = msg.AllTime,
            HofData = JsonUtility.FromJson<HallOfFameResponse>(msg.HofDataJSON),
        });
    }

    /// <summary>
    /// Maps the log type to a colour: Error is red, Recovery green, Warning yellow, and Normal or
    /// any other type gray.
    /// </summary>
    private void OnConsoleMessage(string msg, FungiLogger.LogType logType)
    {
        var color = Color.gray;
        switch(logType)
        {
            case FungiLogger.LogType.Error:
                color = Color.red;
                break;
            case FungiLogger.LogType.Recovery:
                color = Color.green;
                break;
            case FungiLogger.LogType.Warning:
                color = Color.yellow;
                break;
            default:
                break;
        }

        JSBridge.OnNotification(new JSNotification()
        {
            Message = msg,
            Color = Util.ColorHelper.ColorToHex(color),
        });
    }

    private void OnBursted(bool viaButton)
    {
        // Random.value lies in [0, 1], so about a third of bursts are eligible for the tip. It is
        // shown only for button bursts and while fewer than GameOptions.MaxBurstTips tips have
        // been given, and each display counts toward that limit.
        if(UnityEngine.Random.value < 0.33f)
        {
            if(viaButton && GameOptions.BurstTipsGotten < GameOptions.MaxBurstTips)
            {
                GameOptions.IncreaseBurstTip(false);
                JSBridge.OnNotification(new JSNotification()
                {
                    Message = "Pro tip: you can also burst by right clicking on a cell.",
                    Color = Util.ColorHelper.ColorToHex(Color.gray),
                    NotificationType = JSNotification.Type.DEFAULT,
                });
            }
        }
    }

    private void OnNodeRightMouseDown()
    {
        JSBridge.OnNodeRightMouseDown();
    }

    private void OnCantInvertAxon(Axon axon)
    {
        JSBridge.OnNotification(new JSNotification()
        {
            Message = "Can't invert this link because it is leeching.",
            Color = Util.ColorHelper.ColorToHex(Color.gray),
            NotificationType = JSNotification.Type.DEFAULT,
        });
    }

    private void OnCantBurst(Node node)
    {
        // The wording depends on IsLeeched: a leeched cell gets the leech message, and any other
        // refusal gets the no-outward-flow message.
        JSBridge.OnNotification(new JSNotification()
        {
            Message = node.IsLeeched ? "Can't burst this cell because it's already being leeched." :
            "Can't burst this cell because there is no outwards energy flow.",
            Color = Util.ColorHelper.ColorToHex(Color.gray),
            NotificationType = JSNotification.Type.DEFAULT,
        });
    }

    private void onSessionEnds()
    {
        // The hover fields are cleared so FixedUpdate stops streaming hover updates for objects
        // from the ended session.
        hoveredNode = null;
        hoveredOther = null;
        hoveredFood = null;

        // Stopped here so no leaderboard updates reach the page after the session has ended.
        if (leaderboardUpdateRoutine != null)
        {
            StopCoroutine(leaderboardUpdateRoutine);
            leaderboardUpdateRoutine = null;
        }

        JSBridge.OnSessionEnds();
    }

    private void onSpawnStart(InputSpawnHandle spawnHandle)
    {
        spawn = spawnHandle;
        // WorldToScreenPoint returns pixels with the origin at the bottom left. Dividing by the
        // screen size gives 0..1 fractions, and y is flipped so 0 is the top. On 1920x1080, pixel
        // (480, 270) becomes (0.25, 0.75).
        Vector3 pos = Camera.main.WorldToScreenPoint(spawnHandle.OriginPosition);
        JSBridge.OnSpawnStart(pos.x / Screen.width, 1 - (pos.y / Screen.height),
            new JSSpawn(spawnHandle));

    }

    private void onSpawnEnd(InputSpawnHandle spawnHandle)
    {
        // Cleared before notifying the page so FixedUpdate stops sending spawn updates.
        spawn = null;
        JSBridge.OnSpawnEnd();

        // The notification fires only when the origin's fungi has exactly
        // GameConstants.MaxNodesPerFungi nodes; a missing origin or fungi skips it.
        if(spawnHandle.Origin != null && spawnHandle.Origin.Fungi != null && spawnHandle.Origin.Fungi.Nodes.Count == GameConstants.MaxNodesPerFungi)
        {
            JSBridge.OnNotification(new JSNotification()
            {
                Message = "You've reached a maximum of 256 cells",
                Color = Util.ColorHelper.ColorToHex(Color.gray),
                NotificationType = JSNotification.Type.DEFAULT,
            });
        }
    }

    private bool ShouldDisplayPUTip(Node node)
    {
        // A powerup tip shows only when the node holds a powerup whose type the player has not
        // engaged yet.
        return node.IsHoldingPowerup && !container.HasEngagedPowerupType(node.HoldingPowerupType);
    }

    private void onNodeHoverStart(Node node)
    {
        // Stored before the page call so FixedUpdate and onViewportChange pick it up from the next
        // step on.
        hoveredNode = node;
        Vector3 pos = Camera.main.WorldToScreenPoint(node.Position);
        JSBridge.OnHoverStart(pos.x / Screen.width, 1 - (pos.y / Screen.height),
            new JSHover(node, ShouldDisplayPUTip(node)));
    }

    private void onNodeHoverEnd(Node node)
    {
        hoveredNode = null;
        JSBridge.OnHoverEnd();
    }

    private void onFoodHoverStart(Food food)
    {
        hoveredFood = food;

        Vector3 pos = Camera.main.WorldToScreenPoint(food.Position);
        JSBridge.OnHoverFoodStart(pos.x / Screen.width, 1 - (pos.y / Screen.height), food.UnitName, food.Energy);
    }

    private void onFoodHoverEnd(Food food)
    {
        hoveredFood = null;
        JSBridge.OnHoverFoodEnd();
    }

    private void onOtherHoverStart(Node node)
    {
        hoveredOther = node;

        Vector3 pos = Camera.main.WorldToScreenPoint(node.Position);
        JSBridge.OnHoverOtherStart(pos.x / Screen.width, 1 - (pos.y / Screen.height), new JSHoverOther(node));
    }

    private void onOtherHoverEnd(Node node)
    {
        hoveredOther = null;
        JSBridge.OnHoverOtherEnd();
    }

    /// <summary>
    /// Runs on each physics step rather than each rendered frame. A new JSHover is built each time,
    /// so the powerup-tip flag is re-evaluated continuously.
    /// </summary>
    void FixedUpdate()
    {
        if (hoveredNode != null)
        {
            JSBridge.OnHoverUpdate(new JSHover(hoveredNode, ShouldDisplayPUTip(hoveredNode)));
        }
        if (hoveredOther != null)
        {
            JSBridge.OnHoverOtherUpdate(new JSHoverOther(hoveredOther));
        }
        if (hoveredFood != null)
        {
            JSBridge.OnHoverFoodUpdate(hoveredFood.Energy);
        }

        if (spawn != null)
        {
            JSBridge.OnSpawnUpdate(new JSSpawn(spawn));
        }
    }

    // Update is called once per frame
    void Update()
    {
        // All keyboard handling is skipped until a session is active.
        if (container == null || !container.SessionIsActive)
            return;

        // press enter
        if (container.AllowChatOrConsoleInput &&
            Input.GetKeyUp(KeyCode.Return)
            && !Input.GetKey(KeyCode.W) && !Input.GetKey(KeyCode.A) && !Input.GetKey(KeyCode.S) && !Input.GetKey(KeyCode.D)
            && !Input.GetKey(KeyCode.X) && !Input.GetKey(KeyCode.Z) &&
            !Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.LeftArrow)
            && !Input.GetKey(KeyCode.DownArrow) && !Input.GetKey(KeyCode.RightArrow))
        {
            // Enter opens chat on key release, only while chat or console input is allowed.
            // Releasing it while any of WASD, X, Z or the arrow keys is held does nothing.
            var myController = container.GetMyController();
            JSBridge.OnWantsChat(myController.PlayerName, myController.ControllerColor);
            }

        // Full Screen
        if (Input.GetKeyDown(KeyCode.F))
        {
            JSBridge.OnFullScreenToggle();
        }

        // Quality
        else if (Input.GetKeyDown(KeyCode.H) && container.SessionIsActive)
        {
            // Toggles quality by passing true when the current preset is LQ, then reports whether
            // the result is HQ.
            GameOptions.AdjustQuality(GameOptions.CurrentQuality == GameOptions.QualityPreset.LQ);
            JSBridge.OnQualityChange(GameOptions.CurrentQuality == GameOptions.QualityPreset.HQ);
            JSBridge.OnNotification(new JSNotification()
            {
                Message = "Quality set to " + (GameOptions.CurrentQuality == GameOptions.QualityPreset.HQ ? " high " : "low"),
                Color = Util.ColorHelper.ColorToHex(Color.gray),
                NotificationType = JSNotification.Type.DEFAULT,
            }) ;
        }

        // Implode
        else if (Input.GetKeyDown(KeyCode.M) && container.SessionIsActive)
        {
            // nothing to do...
        }

        // Invert zoom
        else if (Input.GetKeyDown(KeyCode.I) && container.SessionIsActive)
        {
            // Flips the desktop zoom direction in GameOptions and confirms it with a gray
            // notification.
            GameOptions.DesktopInvertZoom = !GameOptions.DesktopInvertZoom;
            JSBridge.OnNotification(new JSNotification()
            {
                Message = "Zoom direction inverted",
                Color = Util.ColorHelper.ColorToHex(Color.gray),
                NotificationType = JSNotification.Type.DEFAULT,
            });
        }
    }

    public void NotifyRoomLinkIsCopied()
    {
        // The confirmation appears only during an active session; otherwise the call does nothing.
        if (container.SessionIsActive)
        {
            JSBridge.OnNotification(new JSNotification()
            {
                Message = "Room link copied to clipboard!",
                Color = Util.ColorHelper.ColorToHex(Color.gray),
                NotificationType = JSNotification.Type.DEFAULT,
            });
        }
    }

    string hoverStatusText(Node node)
    {
        if (node.IsLeeching)
        {
            return "Leeching (" + node.LeechingFrom.Energy + ")";
        }
        if(node.IsLeeched)
        {
            return "Leeched by " + node.LeechedBy.Fungi.PlayerName;
        }
        if (node.IsBursting)
        {
            return "Bursting";
        }
        return string.Empty;

    }
    
    private void onSpawnFungi(FungiController controller, Fungi fungi)
    {
        // Fires for each spawn of the player's own fungi and resets the per-life leaderboard
        // tracking.
        JSBridge.OnSpawn();

        // Stopping the previous updater ensures only one coroutine pushes leaderboard data after a
        // respawn.
        if(leaderboardUpdateRoutine != null)
        {
            StopCoroutine(leaderboardUpdateRoutine);
        }
        leaderboardUpdateRoutine = StartCoroutine(LeaderboardUpdater());
        // Seeded with the number of controllers so the first Mathf.Min in LeaderboardUpdater takes
        // any real rank at or below it.
        bestRank = container.clientSession.Controllers.Count;
    }

    private void onKill(FungiStatsSampler statsSampler)
    {
        // Sends the best rank reached during this life together with the sampled stats.
        JSBridge.OnKill(new JSGameOverStats(statsSampler, bestRank));
    }

    private void onCheckmate()
    {
        JSBridge.OnCheckmate();
    }


    /// <summary>
    /// Sets the flag before the page call so camera changes start re-sending hotkeys immediately.
    /// </summary>
    private void onOverviewStart(ViewportHotkeys viewportHotkeys)
    {
        inOverview = true;
        JSBridge.OnViewStart(new JSViewUpdate(viewportHotkeys));
    }
    private void onOverviewEnd()
    {
        inOverview = false;
        JSBridge.OnViewEnd();
    }
    private void onLockSave(ViewportHotkeys viewportHotkeys, int lockIndex)
    {
        // Saving a lock opens the page's view display with the saved lock index. Jumping to a lock
        // below only updates that display.
        JSBridge.OnViewStart(new JSViewUpdate(viewportHotkeys, lockIndex));
    }
    private void onLockJumpTo(ViewportHotkeys viewportHotkeys, int lockIndex)
    {
        JSBridge.OnViewUpdate(new JSViewUpdate(viewportHotkeys, lockIndex));
    }

    /// <summary>
    /// Re-places page popups after the camera moves, converting world positions with the same
    /// fraction and y-flip as onSpawnStart.
    /// </summary>
    void onViewportChange()
    {
        if (!container.SessionIsActive)
        {
            return;
        }

        // Update hover notification coordinates
        if (hoveredNode != null)
        {
            Vector3 hoveredPos = Camera.main.WorldToScreenPoint(hoveredNode.Position);
            JSBridge.OnHoverMove(hoveredPos.x / Screen.width, 1 - (hoveredPos.y / Screen.height));
        }
        if (hoveredOther != null)
        {
            Vector3 hoveredPos = Camera.main.WorldToScreenPoint(hoveredOther.Position);
            JSBridge.OnHoverOtherMove(hoveredPos.x / Screen.width, 1 - (hoveredPos.y / Screen.height));
        }
        if (hoveredFood != null)
        {
            Vector3 hoveredPos = Camera.main.WorldToScreenPoint(hoveredFood.Position);
            JSBridge.OnHoverFoodMove(hoveredPos.x / Screen.width, 1 - (hoveredPos.y / Screen.height));
        }

        // The spawn popup follows the origin position of the drag.
        if (spawn != null)
        {
            Vector3 spawnPos = Camera.main.WorldToScreenPoint(spawn.OriginPosition);
            JSBridge.OnSpawnMove(spawnPos.x / Screen.width, 1 - (spawnPos.y / Screen.height));
        }

        // Update overview coordinates
        if (inOverview)
        {
            JSBridge.OnViewUpdate(new JSViewUpdate(container.GetViewportHotkeys()));
        }
    }
    /// <summary>
    /// Loops while the wrapper reports a living fungi, waiting one second before each update, so
    /// the first update arrives a second after spawn. Each pass builds the leaderboard for the
    /// current fungi key, lowers bestRank and sends the result.
    /// </summary>
    private IEnumerator LeaderboardUpdater()
    {
        while(container.HasFungiNow)
        {
            yield return new WaitForSeconds(1f);

            int fungiKey = container.FungiKeyNow;
            var lb = JSLeaderboard.Create(container.clientSession, fungiKey);
            bestRank = Mathf.Min(bestRank, lb.YouRank);

            JSBridge.OnLeaderboardUpdate(lb);
        }

        // Marks that no updater is running once the fungi is gone.
        leaderboardUpdateRoutine = null;
    }
}
