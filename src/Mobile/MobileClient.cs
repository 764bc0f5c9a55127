/*
 * Runs the mobile game client as one persistent Unity object that owns a GameSessionWrapper,
 * subscribes to its session events and turns them into mobile UI: hover panels, leaderboard,
 * console notifications, kill screen and in-session menu. StartGame copies launch settings into
 * the wrapper and calls Play, so Start must already have created the wrapper. Session start and
 * successful migration build the hovers and leaderboard, while errors, session end and migration
 * start tear them down through UnbindSessionStuff. Spawn, checkmate and kill events switch between
 * the play UI, the kill screen and the game-over hand-off through OnGameOverEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Flow;
using Mobile;
using Monolith.GameLiftClientAPI;
using Network;
using static Network.Commands;
using UnityEngine;
using UnityEngine.UI;
using Util;

namespace Mobile
{
    /// <summary>
    /// Launch settings passed to StartGame, which copies each field into the session wrapper.
    /// </summary>
    [Serializable]
    public class MobileClientStartGameParameters
    {
        public string PlayerName;
        /// <summary>
        /// An empty key is stored as null, and any non-empty key also turns on debug mode in
        /// StartGame.
        /// </summary>
        public string AccessKey;
        public bool DebugMode;
        public bool FirstTime;
        public string RoomId;
        public string QueueName;
        /// <summary>
        /// When set and RoomId is empty, StartGame switches to the "dev" queue and sets the global
        /// development flag.
        /// </summary>
        public bool DevelopmentBuild;
    }

    public class MobileClient : MonoBehaviour
    {
        /// <summary>
        /// Held by the first instance to wake; later ones destroy themselves, so the static
        /// OnButton always reads this instance's buttons.
        /// </summary>
        public static MobileClient Instance { get; private set; }

        public Canvas IngameCanvas;
        public Canvas UICanvas;
        public InSessionMenu InSessionMenu;
        public MobileKill MobileKill;
        public GameObject HamburgerGO;
        public GameObject ZoomerGO;
        public GameObject ChatGO;
        public MobileZoomerButton Zoomer;
        public MobileChatButton ChatButton;

        /// <summary>
        /// Created in Start; InSession, RewardedRespawnAllowed and the other members that read it
        /// throw a null reference if they are called before Start has run.
        /// </summary>
        private GameSessionWrapper container;

        /// <summary>
        /// Raised by GotoGameover with the kill's stats sampler and the leaderboard's best rank.
        /// </summary>
        public Action<FungiStatsSampler, int> OnGameOverEvent;
        public Action OnSessionEnds;
        public Action<string> OnError;

        private MobileHover hover;
        private MobileHoverFood hoverFood;
        private MobileHoverOther hoverOther;
        private MobileHoverPowerup hoverPowerup;
        private MobileLeaderboard leaderboard;
        /// <summary>
        /// Saved in onBeginMigrate and handed to the new leaderboard in onMigrateEndSuccess, so the
        /// best rank carries across a server migration.
        /// </summary>
        private int cachedBestRank;

        private bool supported;
        /// <summary>
        /// Kept after StartGame and invoked from onSessionStarts; the migration path does not call
        /// it.
        /// </summary>
        private Action onStartCallback;

        /// <summary>
        /// Set by onCheckmate and cleared on every spawn; onKill reads it to choose between the
        /// delayed kill screen and an immediate game over.
        /// </summary>
        private bool wasCheckmate;
        /// <summary>
        /// Powerup types engaged, stored as ints; OnEngagedPU adds each type once.
        /// </summary>
        private HashSet<int> puTips = new HashSet<int>();

        /// <summary>
        /// Set by the overview start and end events and reset to false whenever a session starts or
        /// a migration completes.
        /// </summary>
        private bool inOverview;

        public bool InSession
        {
            get { return container.InSession; }
        }

        public bool RewardedRespawnAllowed
        {
            // False whenever there is no client session, rather than throwing.
            get { return container.clientSession != null && container.clientSession.Mods.RewardedSpawnAllowed; }
        }

        private void Awake()
        {
            if (Instance != null)
            {
                Debug.LogWarning("More than one MobileClient, destroying latest");
                Destroy(gameObject);
                return;
            }

            Instance = this;
            // Keeps the client alive across scene loads, so session state and subscriptions
            // survive them.
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Counterpart of ShowUIButtons; chat is turned off here regardless of the chat option.
        /// </summary>
        private void HideUIButtons()
        {
            HamburgerGO.Deactivate();
            Zoomer.Deactivate();
            MobileChatButton.SetActive(false);
        }

        private void ShowUIButtons()
        {
            HamburgerGO.Activate();
            Zoomer.Activate();
            // The chat button comes back only when mobile chat is enabled in the game options.
            MobileChatButton.SetActive(GameOptions.MobileChat);
        }

        void Start()
        {
            // The wrapper must exist before the subscriptions below, and before StartGame or any
            // property touches it.
            container = GameSessionWrapper.Create();
            container.UsePolishedUI = true;

            HideUIButtons();

            container.OnError += onError;
            container.OnBeginMigrate += onBeginMigrate;
            container.OnEndMigrateSuccess += onMigrateEndSuccess;
            container.OnSessionStarts += onSessionStarts;
            
            container.OnSessionEnds += onSessionEnds;

            container.OnPlayerStyleDataChanged += onPlayerStyleDataChanged;

            container.DidSpawnFungi += onSpawnFungi;
            container.OnKill += onKill;

            container.OnSpawnStart += onSpawnStart;
            container.OnSpawnEnd += onSpawnEnd;

            container.OnNodeHoverStart += onNodeHoverStart;
            container.OnNodeHoverEnd += onNodeHoverEnd;

            container.OnFoodHoverStart += onFoodHoverStart;
            container.OnFoodHoverEnd += onFoodHoverEnd;
            container.OnChangeCursor += onChangeCursor;

            container.OnOtherNodeHoverStart += onOtherHoverStart;
            container.OnOtherNodeHoverEnd += onOtherHoverEnd;

            container.OnCheckmate += onCheckmate;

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

            container.OnEngagedPU += OnEngagedPU;
            container.OnGrabbedPU += OnGrabbedPU;
        }

        /// <summary>
        /// Hides the play UI and blocks the session before opening the menu;
        /// HandleInSessionMenuResult later unblocks the session and restores the UI.
        /// </summary>
        public void OnHamburgerClick()
        {
            leaderboard.Hide();
            MobileConsole.Instance.Hide();
            HamburgerGO.Deactivate();
            ChatGO.Deactivate();
            Zoomer.Deactivate();

            container.SetBlock(true);
            InSessionMenu.Open(HandleInSessionMenuResult, false);
        }

        /// <summary>
        /// Returns true when the touch lies over a hover button or over the hamburger, zoomer or
        /// chat object, and always returns true while the joystick or zoomer is in use, so touches
        /// during those gestures count as button presses.
        /// </summary>
        public static bool OnButton(Vector2 screenPos)
        {
            if (!MobileJoystick.IsActing && !MobileZoomerButton.IsActing)
            {
                return Misc.OnGameObjects(screenPos, go =>
                {
                    return MobileHover.OnButtonPredicate(go)
                           || go == Instance.HamburgerGO
                           || go == Instance.ZoomerGO
                           || go == Instance.ChatGO;
                });
            }

            return true;
        }

        /// <summary>
        /// All three outputs are null and the result is false unless a session is running and the
        /// local controller exists; only then are all three filled and true returned.
        /// </summary>
        public bool GetInviteParams(out string playerName, out string queueName, out string roomId)
        {
            playerName = null;
            queueName = null;
            roomId = null;

            if (!InSession)
                return false;

            var myController = container.GetMyController();
            if (myController == null)
                return false;

            playerName = myController.PlayerName;
            queueName = container.clientSession.ConnectedServerQueueName;
            roomId = container.clientSession.ConnectedServerRoomId;
            return true;
        }

        public string CurrentInSessionRoomId
        {
            get
            {
                // Outside a session this returns an empty string, not null.
                if (!InSession)
                    return string.Empty;
                return container.clientSession.ConnectedServerRoomId;
            }
        }

        /// <summary>
        /// Fills the wrapper's player data and options from the launch settings, prepares the
        /// client pools, stores the start callback, then calls Play; the session events subscribed
        /// in Start take over from there.
        /// </summary>
        public void StartGame(MobileClientStartGameParameters startGameParams, Action OnStart = null)
        {
            container.PlayerData = new PlayerDataModel()
            {
                PlayerName = startGameParams.PlayerName,
                AccessKey =
                    !string.IsNullOrEmpty(startGameParams.AccessKey) ? startGameParams.AccessKey : null
            };

            // Example: DebugMode false with AccessKey "abc" still enables debug mode; DebugMode
            // false with an empty key leaves it off.
            container.DebugMode = startGameParams.DebugMode || !string.IsNullOrEmpty(container.PlayerData.AccessKey);
            container.FirstTime = startGameParams.FirstTime;
            container.RoomId = startGameParams.RoomId;
            container.QueueName = startGameParams.QueueName;
            container.DevelopmentBuild = startGameParams.DevelopmentBuild;
            // Every mobile start uses UDP and touch input, whatever the launch settings say.
            container.Protocol = "UDP";
            container.UseTouchInput = true;

            // The dev queue override applies only without a room id, so joining a specific room
            // keeps the requested queue; the global flag set here also gates OnConsoleMessage.
            if (startGameParams.DevelopmentBuild && string.IsNullOrEmpty(startGameParams.RoomId))
            {
                container.QueueName = "dev";
                GameOptions.DEVELOPMENT_BUILD = true;
                Debug.Log("Development build set");
            }

            // Pools are initialised before Play so they exist by the time session objects are
            // spawned.
            Pool.Pools.InitClientPools();

            onStartCallback = OnStart;

            container.Play();
        }

        /// <summary>
        /// Called on session start and on migration success; each hover is attached to the wrapper
        /// and drawn on the in-game canvas.
        /// </summary>
        private void CreateHovers()
        {
            hover = MobileHover.Attach(container, IngameCanvas);
            hoverFood = MobileHoverFood.Attach(container, IngameCanvas);
            hoverOther = MobileHoverOther.Attach(container, IngameCanvas);
            hoverPowerup = MobileHoverPowerup.Attach(container, IngameCanvas);
        }

        /// <summary>
        /// Null checks let this run from UnbindSessionStuff even when no session ever created the
        /// hovers, for example on an early error.
        /// </summary>
        private void DestroyHovers()
        {
            if (hover != null)
                Destroy(hover.gameObject);
            if (hoverFood != null)
                Destroy(hoverFood.gameObject);
            if (hoverOther != null)
                Destroy(hoverOther.gameObject);
            if (hoverPowerup != null)
                Destroy(hoverPowerup.gameObject);
        }

        /// <summary>
        /// Hides the hovers but keeps their objects, unlike DestroyHovers; used on kill and
        /// checkmate while the session continues.
        /// </summary>
        private void HideHovers()
        {
            if (hover != null)
                hover.Hide();
            if (hoverFood != null)
                hoverFood.Hide();
            if (hoverOther != null)
                hoverOther.Hide();
            if (hoverPowerup != null)
                hoverPowerup.Hide();
        }

        /// <summary>
        /// Builds the per-session UI: hovers, leaderboard, optional tip manager and a reset
        /// console, then runs the start callback.
        /// </summary>
        private void onSessionStarts(NetworkClientSession session)
        {
            inOverview = false;
            CreateHovers();
            var myFungiInput = container.GetMyController();
            Debug.Log("*********** MOBILECLIENT: OnSessionStarts");

            // Created here and dereferenced by onSpawnFungi, onKill, onCheckmate, onBeginMigrate
            // and the menu handler, so those events assume a session has already started.
            leaderboard = MobileLeaderboard.Create(UICanvas, session, myFungiInput);

            if (GameOptions.ShouldCreateTipManager)
                IngameTipManager.CreateMobile(myFungiInput, container, IngameCanvas.GetComponent<RectTransform>());

            MobileConsole.Instance.Reset();

            onStartCallback?.Invoke();
            // On a first run, FPS is averaged over a fixed measurement window; below the
            // threshold, quality is lowered and a console message is posted, which only appears in
            // development builds.
            if (GameOptions.NativeIsFirstTime)
            {
                GamePerformanceMeasurerer.Measure(GameConstants.FirstTimeMeasureSeconds, avgFps =>
                {
                    if (container.DebugMode)
                    {
                        Debug.Log("Avg FPS: " + avgFps);
                        OnConsoleMessage("Average FPS: " + avgFps, FungiLogger.LogType.Normal);
                    }
                    if (avgFps < GameConstants.FirstTimeLowQualityTreshold)
                    {
                        OnConsoleMessage("Average FPS below treshold, setting quality to low", FungiLogger.LogType.Normal);
                        GameOptions.AdjustQuality(false);
                    }
                });
            }
        }

        /// <summary>
        /// Rebuilds what onBeginMigrate tore down: closes the loading screen, recreates hovers and
        /// the leaderboard with the cached best rank, and shows the play UI again.
        /// </summary>
        private void onMigrateEndSuccess()
        {
            Debug.Log("******************** ON END MIGRATE SUCCESS");
            Loading.Close();
            
            var myFungiInput = container.GetMyController();
            inOverview = false;
            CreateHovers();

            leaderboard = MobileLeaderboard.Create(UICanvas, container.clientSession, myFungiInput, cachedBestRank);
            // The menu is closed without a result, so its handler does not run and the session is
            // unblocked here instead.
            if (InSessionMenu.IsOpen)
            {
                InSessionMenu.CloseWithout();
                container.SetBlock(false);
            }

            if (GameOptions.ShouldCreateTipManager)
                IngameTipManager.CreateMobile(myFungiInput, container, IngameCanvas.GetComponent<RectTransform>(), true);

            MobileConsole.Instance.Reset();

            leaderboard.Show();
            MobileConsole.Instance.Show();
            ShowUIButtons();
        }

        /// <summary>
        /// The session is unblocked first for every result; Close and Invite both restore the
        /// buttons, leaderboard and console, while Quit kills the session after a short delay.
        /// </summary>
        private void HandleInSessionMenuResult(InSessionMenu.InSessionMenuResult result)
        {
            container.SetBlock(false);

            switch (result.Result)
            {
                case InSessionMenu.InSessionMenuResult.ResultType.Close:
                    ShowUIButtons();
                    leaderboard.Show();
                    MobileConsole.Instance.Show();
                    break;
                case InSessionMenu.InSessionMenuResult.ResultType.Invite:
                    ShowUIButtons();
                    leaderboard.Show();
                    MobileConsole.Instance.Show();
                    break;
                case InSessionMenu.InSessionMenuResult.ResultType.Quit:
                    // The half-second wait uses real time via WaitAndCall, so it still elapses
                    // when the time scale is zero.
                    StartCoroutine(WaitAndCall(.5f, () =>
                    {
                        container.Kill();
                    }));
                    break;
            }
        }

        public void RemoveViewLock(int number)
        {
        }

        public void SetBlock(int block)
        {
        }

        public void GotoViewLock(int number)
        {
        }

        public void LeaveSession()
        {
            container.Leave();
        }

        /// <summary>
        /// Posts a notice when the wrapper turns the message down instead of sending it.
        /// </summary>
        public void Chat(string msg)
        {
            if (!container.Chat(msg))
                MobileConsole.Instance.NewNotification(Theme.DarkGrayColor, "We think you're a little too chatty!", 5f);
        }

        public void Respawn(bool rewarded)
        {
            container.Respawn(rewarded);
        }

        private void onChangeCursor(int cursor)
        { }

        public void RaiseError(string error)
        {
            onError(error);
        }

        /// <summary>
        /// Tears down the session UI before logging and forwarding the message, so listeners of
        /// OnError see the UI already cleared.
        /// </summary>
        private void onError(string errorMsg)
        {
            UnbindSessionStuff();
            Debug.LogError(errorMsg);
            OnError?.Invoke(errorMsg);
        }

        private void onSessionEnds()
        {
            UnbindSessionStuff();
            OnSessionEnds?.Invoke();
        }

        /// <summary>
        /// Shared teardown for errors, session end and migration start; the menu is closed without
        /// a result so HandleInSessionMenuResult does not restore UI that is being removed.
        /// </summary>
        private void UnbindSessionStuff()
        {
            if (InSessionMenu.IsOpen)
                InSessionMenu.CloseWithout();
            
            DestroyHovers();
            MobileKill.Hide();
            HideUIButtons();
        }

        private void onBeginMigrate(ClientMigrateInfo migrateInfo)
        {
            // Read before the teardown below, while the leaderboard still holds the rank; this
            // assumes a session start already created it.
            cachedBestRank = leaderboard.BestRank;
            UnbindSessionStuff();
            
            Loading.OpenDuringMigrate();

            Debug.Log("******************** ON BEGIN MIGRATE");
        }

        private void onPlayerStyleDataChanged(JSChangeStyleData data)
        { }

        /// <summary>
        /// Chat from other players is shown only while mobile chat is enabled, as a five-second
        /// notification in the sender's colour.
        /// </summary>
        private void onChatMessageReceived(FungiController source, string msg)
        {
            if (!GameOptions.MobileChat)
                return;

            MobileConsole.Instance.NewNotification(source.ControllerColor, $"{source.PlayerName}: {msg}", 5f);
        }

        private void onOtherEnteredGame(FungiController controller)
        { }

        private void onOtherLeftGame(FungiController controller)
        { }

        private void onOtherFungiKilled(Fungi fungi)
        {
            // Defeats of fungi flagged AFK are not announced.
            if (!fungi.AFK)
                MobileConsole.Instance.NewNotification(fungi.Color, $"{fungi.Controller.PlayerName} has been defeated!", 5f);
        }

        /// <summary>
        /// otherCount counts the other controllers in the session. From 10 upward, one spawn in
        /// five gets the "up against" message.
        /// </summary>
        private void onOtherFungiSpawned(FungiController controller, Fungi fungi)
        {
            // The local controller is subtracted from the count; example: 12 controllers gives 11
            // others, so about one spawn in five reads "up against 11 fungi!", while 10
            // controllers gives 9 others and always "has spawned!".
            int otherCount = 0;
            if (container.clientSession != null)
                otherCount = container.clientSession.Controllers.Count - 1;

            if (otherCount >= 10 && UnityEngine.Random.value < 0.2f)
            {
                MobileConsole.Instance.NewNotification(fungi.Color, $"{controller.PlayerName} is up against {otherCount} fungi!", 5f);
            }
            else
            {
                MobileConsole.Instance.NewNotification(fungi.Color, $"{controller.PlayerName} has spawned!", 5f);
            }
        }

        private void onEligableHof(EligableForHallOfFameMessage msg)
        {
            MobileConsole.Instance.NewNotification(msg.ControllerColor, $"{msg.Name} has grown so large, welcome to the hall of fame!", 5f);
        }

        private void onEnterHof(EnteredHallOfFameMessage msg)
        {
        }

        private void OnConsoleMessage(string msg, FungiLogger.LogType logType)
        {
            // Notifications appear only in development builds; errors show red, recovery green,
            // warnings yellow and every other type gray.
            if (GameOptions.DEVELOPMENT_BUILD)
            {
                Color c;
                switch(logType)
                {
                    case FungiLogger.LogType.Error:
                        c = Color.red;
                        break;
                    case FungiLogger.LogType.Recovery:
                        c = Color.green;
                        break;
                    case FungiLogger.LogType.Warning:
                        c = Color.yellow;
                        break;
                    default:
                        c = Color.gray;
                        break;
                }

                MobileConsole.Instance.NewNotification(c, msg, 5f);
            }
        }

        private void OnBursted(bool viaButton)
        {
            // About one burst in three made with the button shows the double-tap tip, until the
            // tip count reaches its maximum; each tip shown raises the count.
            if (UnityEngine.Random.value < 0.33f)
            {
                if (viaButton && GameOptions.BurstTipsGotten < GameOptions.MaxBurstTips)
                {
                    GameOptions.IncreaseBurstTip(false);
                    MobileConsole.Instance.NewNotification(Color.gray, $"Pro tip: you can also burst with a double tap", 5f);
                }
            }
        }

        private void OnNodeRightMouseDown()
        {
        }

        private void OnCantInvertAxon(Axon axon)
        {
        }

        private void OnCantBurst(Node node)
        {
        }

        private void onSpawnStart(InputSpawnHandle spawnHandle)
        { }

        private void onSpawnEnd(InputSpawnHandle spawnHandle)
        {
            // Skips spawns that have no origin or no origin fungi.
            if (spawnHandle.Origin == null || spawnHandle.Origin.Fungi == null)
                return;

            // The notice fires only when the node count equals the maximum exactly; its text is
            // fixed and not built from the constant.
            if (spawnHandle.Origin.Fungi.Nodes.Count == GameConstants.MaxNodesPerFungi)
            {
                MobileConsole.Instance.NewNotification(Theme.DarkGrayColor, "You've reached a maximum of 256 cells", 5f);
            }
        }

        private void onNodeHoverStart(Node node)
        { }

        private void onNodeHoverEnd(Node node)
        { }

        private void onFoodHoverStart(Food food)
        { }

        private void onFoodHoverEnd(Food food)
        { }

        private void onOtherHoverStart(Node node)
        { }

        private void onOtherHoverEnd(Node node)
        { }

        void FixedUpdate()
        {
        }

        void Update()
        {
            var active = container.SessionIsActive;
        }

        /// <summary>
        /// Each spawn sets the theme core colour that MobileLogo reads for its blobs, clears the
        /// checkmate flag and resets the best rank for the new life.
        /// </summary>
        private void onSpawnFungi(FungiController controller, Fungi fungi)
        {
            Theme.CoreColor = fungi.Color;
            wasCheckmate = false;
            MobileKill.Hide();
            leaderboard.ResetBestRank();

            // The first spawn on a fresh install clears the first-time flag and opens the menu in
            // its first-time mode, with the play UI hidden and the session blocked.
            if (GameOptions.NativeIsFirstTime)
            {
                GameOptions.NativeIsFirstTime = false;
                leaderboard.Hide();
                MobileConsole.Instance.Hide();
                HideUIButtons();
                container.SetBlock(true);
                InSessionMenu.Open(HandleInSessionMenuResult, true);
            }
            else
            {
                leaderboard.Show();
                MobileConsole.Instance.Show();
                ShowUIButtons();

                // If the menu is open it is closed with a Close result; otherwise the session is
                // unblocked directly.
                if (InSessionMenu.IsOpen)
                    InSessionMenu.Close(new InSessionMenu.InSessionMenuResult()
                    {
                        Result = InSessionMenu.InSessionMenuResult.ResultType.Close
                    });
                else
                    container.SetBlock(false);
            }
        }

        /// <summary>
        /// After a normal death, the kill screen shows for three seconds of real time before game
        /// over; after a checkmate the kill screen is already open, so game over follows at once.
        /// </summary>
        private void onKill(FungiStatsSampler statsSampler)
        {
           
            Debug.Log("*********** ONKLL");
            
            leaderboard.Hide();
            HideUIButtons();
            HideHovers();
            if (InSessionMenu.IsOpen)
                InSessionMenu.CloseWithout();

            if (!wasCheckmate)
            {
                MobileKill.Open(false);
                StartCoroutine(WaitAndCall(3f, () =>
                {
                    // The best rank is read when the delayed call runs, not at the moment of the
                    // kill.
                    GotoGameover(statsSampler, leaderboard.BestRank);
                }));
            }
            else
                GotoGameover(statsSampler, leaderboard.BestRank);
        }

        /// <summary>
        /// Opens the kill screen in checkmate mode and sets the flag that makes the following
        /// onKill skip its delay.
        /// </summary>
        private void onCheckmate()
        {
            HideUIButtons();
            HideHovers();
            if (InSessionMenu.IsOpen)
                InSessionMenu.CloseWithout();

            wasCheckmate = true;
            MobileKill.Open(true);
            leaderboard.Hide();
            MobileConsole.Instance.Hide();
        }

        /// <summary>
        /// Waits in unscaled real time, so pausing through the time scale does not hold back the
        /// callback.
        /// </summary>
        private IEnumerator WaitAndCall(float d, Action callback)
        {
            yield return new WaitForSecondsRealtime(d);
            callback.Invoke();
        }

        /// <summary>
        /// The kill screen is hidden before the game-over event is raised to listeners.
        /// </summary>
        private void GotoGameover(FungiStatsSampler statsSampler, int bestRank)
        {
            MobileKill.Hide();
            OnGameOverEvent?.Invoke(statsSampler, bestRank);
        }

        private void OnGrabbedPU(Powerup powerup)
        {
        }

        private void OnEngagedPU(Powerup powerup)
        {
            if (!puTips.Contains((int)powerup.PowerupType))
                puTips.Add((int)powerup.PowerupType);
        }

        private void onOverviewStart(ViewportHotkeys viewportHotkeys)
        {
            inOverview = true;
        }

        private void onOverviewEnd()
        {
            inOverview = false;
        }

        private void onLockSave(ViewportHotkeys viewportHotkeys, int lockIndex)
        {
        }

        private void onLockJumpTo(ViewportHotkeys viewportHotkeys, int lockIndex)
        {
        }
    }
}
