/*
 * Turns the local player's pointer input into requests on their own fungi and drives the cursor,
 * hover and spawn-drag feedback. A touch or mouse detector, chosen in Start, calls the public
 * On... handlers. Each handler returns early while Blocked, updates the hovered* fields, raises
 * the matching System.Action and calls DecideCursor. Dragging from a node creates an
 * InputSpawnHandle, which a coroutine refreshes until onSpawnFinished clears it. Instances must
 * come from Create, which allows only one at a time through a static flag and Instance; OnDestroy
 * resets both.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;
using Util;
using Ripple;

public class FungiLocalInputController : FungiController, IEventTarget, IFindTargetUnit
{
    /// <summary>
    /// Sent to web listeners as an int equal to the declaration index (Normal 0 through SpawnStart
    /// 4), so reordering these values changes what listeners receive.
    /// </summary>
    public enum CursorTypes
    {
        Normal,
        NodeHover,
        AxonHover,
        Blocked,
        SpawnStart
    }

    public System.Action OnNodeRightMouseDown_e;
    /// <summary>
    /// Receives the int value of a CursorTypes; it is only raised when WebUI is true.
    /// </summary>
    public System.Action<int> OnWebCursorChange;

    public System.Action<Node> OnOwnedNodeHoverStart_e;
    public System.Action<Node> OnOwnedNodeHoverEnd_e;

    public System.Action<Node> OnOtherNodeHoverStart_e;
    public System.Action<Node> OnOtherNodeHoverEnd_e;

    public System.Action<Food> OnFoodHoverStart_e;
    public System.Action<Food> OnFoodHoverEnd_e;

    public System.Action<Powerup> OnPowerupHoverStart_e;
    public System.Action<Powerup> OnPowerupHoverEnd_e;

    public System.Action<Axon> OnOwnedAxonHoverStart_e;
    public System.Action<Axon> OnOwnedAxonHoverEnd_e;

    public System.Action<Node> OnRangeUpgradeButtonHoverStart;
    public System.Action<Node> OnRangeUpgradeButtonHoverEnd;

    public System.Action<Node> OnAnchorButtonHoverStart;
    public System.Action<Node> OnAnchorButtonHoverEnd;

    public System.Action<Node> OnCantBurst;
    public System.Action<InputSpawnHandle> OnSpawnStart;
    public System.Action<InputSpawnHandle> OnSpawnEnd;
    /// <summary>
    /// Set in OnNodeDragStart and set back to null by onSpawnFinished, ResetCursorAndHover and
    /// checkCheckMate; while it is non-null, DecideCursor always picks SpawnStart and no second
    /// drag can start.
    /// </summary>
    protected InputSpawnHandle spawnHandle;
    public System.Action<Axon> OnCantInvertAxon;
    public System.Action<Powerup> OnPowerupGrab;

    public System.Action<bool> OnBursted;
    public System.Action OnAnchored;
    public System.Action OnUpgraded;

    public System.Action<int> OnSaveLock;
    public System.Action<int> OnMoveToLock;
    public System.Action OnOverviewStart;
    public System.Action OnOverviewEnd;

    /// <summary>
    /// Set only through OnEligableForDragChange; for an owned node that can spawn, it picks
    /// NodeHover when true and Normal when false.
    /// </summary>
    private bool isEligableForDrag = false;

    public System.Action OnCheckmate;

    // used for preventing multiple instances of this class in the same session.
    // A static variable keeps track of this instead of looking for existing controllers
    // in session.FungiControllers since there is no guarantee for this being called before controller is added
    protected static bool localInputControllerIsPresent;

    /// <summary>
    /// Each field holds a unit from its hover-start handler until its hover-end handler;
    /// DecideCursor and OnGUI read them in priority order.
    /// </summary>
    private Axon hoveredAxon = null;
    private Node hoveredNode = null;
    private Food hoveredFood = null;
    private Powerup hoveredPowerup = null;

    /// <summary>
    /// Set by checkCheckMate and cleared on each successful ExecuteSpawnFungi; while true, the
    /// leech and destroy handlers skip re-checking, and autoKill goes on to request a kill.
    /// </summary>
    private bool checkmate = false;

    /// <summary>
    /// Raw flag; the Blocked property also reports true whenever there is no fungi.
    /// </summary>
    protected bool _blocked = false;
    private Magnifier MyMagnifier;
    private UnitInputDetection inputDetection;

    public override bool IsLocal
    {
        get { return true; }
    }

    /// <summary>
    /// Has no effect without WebUI or without a subscriber.
    /// </summary>
    protected void ChangeCursor(CursorTypes cursor)
    {
        if (WebUI)
        {
            if (OnWebCursorChange != null)
                OnWebCursorChange((int)cursor);
        }
    }
    public void OnEligableForDragChange(bool eligable)
    {
        isEligableForDrag = eligable;
        DecideCursor();
    }

    /// <summary>
    /// Priority order: an active or pending spawn, then an owned node, then an owned axon, then
    /// another player's node, then Normal. Example: an owned node that cannot spawn and is not
    /// leeched gives Normal below GameConstants.MaxNodesPerFungi nodes and Blocked at the cap.
    /// </summary>
    private void DecideCursor(bool onNodeMouseDownAndCanSpawn = false)
    {
        if (spawnHandle != null || onNodeMouseDownAndCanSpawn)
        {
            ChangeCursor(CursorTypes.SpawnStart);
        }
        else if (hoveredNode != null && IsOwned(hoveredNode))
        {
            // A leeched owned node that cannot spawn always gives Blocked; a node that can spawn
            // ignores the node cap.
            ChangeCursor(hoveredNode.CanSpawn ? (isEligableForDrag ? CursorTypes.NodeHover : CursorTypes.Normal) : ((hoveredNode.IsLeeched) ? CursorTypes.Blocked : hoveredNode.Fungi.Nodes.Count < GameConstants.MaxNodesPerFungi ? CursorTypes.Normal : CursorTypes.Blocked));
        }
        else if (hoveredAxon != null && IsOwned(hoveredAxon))
        {
            ChangeCursor(hoveredAxon.CanInvert ? CursorTypes.AxonHover : CursorTypes.Normal);
        }
        else if (hoveredNode != null && !IsOwned(hoveredNode))
        {
            // if the hovered node is leeching from this controller's fungi, show the blocked cursor
            if (hoveredNode.IsLeeching)
            {
                // The cast yields null when the leech source is not a Node, which gives Normal.
                // Another player's node that is not leeching leaves the cursor unchanged.
                Node leechedFrom = hoveredNode.LeechingFrom as Node;
                if (leechedFrom != null && leechedFrom.Fungi == fungi)
                {
                    ChangeCursor(CursorTypes.Blocked);
                    return;
                }
                else
                {
                    ChangeCursor(CursorTypes.Normal);
                }
            }
        }
        else
        {
            ChangeCursor(CursorTypes.Normal);
        }
    }

    public override SerializedControllerType ControllerType
    {
        get { return SerializedControllerType.LocalInputController; }
    }

    public override string ControllerTypeDesc
    {
        get
        {
            return "LocalInputController";
        }
    }

    /// <summary>
    /// False when no drag is active or the handle is still too close to its origin node.
    /// </summary>
    public bool IsSpawningAndFarEnough
    {
        get
        {
            return spawnHandle != null && !spawnHandle.TooCloseToOrigin;
        }
    }
    public InputSpawnHandle CurrentSpawnHandle
    {
        get { return spawnHandle; }
    }

    /// <summary>
    /// Setting true resets the cursor and aborts any active spawn drag before the flag changes;
    /// setting false restores nothing.
    /// </summary>
    public bool Blocked
    {
        get
        {
            return _blocked || fungi == null;
        }
        set
        {
            if (value)
            {
                ResetCursorAndHover();
            }
            _blocked = value;
        }
    }
    /// <summary>
    /// Creates the magnifier on demand, so this works even if called before Start.
    /// </summary>
    public void SetMagnifierEnabledWithSpawn(bool value)
    {
        if (MyMagnifier == null)
        {
            MyMagnifier = Magnifier.Create(this);
        }
        MyMagnifier.IsEnabledWithSpawn = value;
    }

    /// <summary>
    /// Aborts an active drag and drops the handle so a new drag can begin; the hovered* fields are
    /// left untouched.
    /// </summary>
    public void ResetCursorAndHover()
    {
        ChangeCursor(CursorTypes.Normal);
        if (spawnHandle != null)
        {
            spawnHandle.Abort();
            spawnHandle = null;
        }
    }
    /// <summary>
    /// These named forwarders exist so the same delegates can be removed from ViewportHotkeys in
    /// OnDestroy.
    /// </summary>
    private void onSaveLock(int lockNumber)
    {
        if (OnSaveLock != null)
        {
            OnSaveLock(lockNumber);
        }
    }

    private void onMoveToLock(int lockNumber)
    {
        if (OnMoveToLock != null)
        {
            OnMoveToLock(lockNumber);
        }
    }

    private void onOverviewStart()
    {
        if (OnOverviewStart != null)
        {
            OnOverviewStart();
        }
    }

    private void onOverviewEnd()
    {
        if (OnOverviewEnd != null)
        {
            OnOverviewEnd();
        }
    }

    /// <summary>
    /// Assigned in CreateFogAndBlobPool.
    /// </summary>
    public BlobManager BlobPool
    {
        get;
        protected set;
    }
    /// <summary>
    /// Stays null unless GameOptions.BurstRipples was on when CreateFogAndBlobPool ran.
    /// </summary>
    public RippleManager RippleManager
    {
        get;
        protected set;
    }
    public ViewportHotkeys ViewportHotkeys
    {
        get;
        private set;
    }

    public static FungiLocalInputController Instance { get; protected set; }

    /// <summary>
    /// Logs and returns null if an instance already exists or no ViewportController is present. The
    /// flag and Instance are set only after InitNew has run.
    /// </summary>
    public static FungiLocalInputController Create(string playerName, Color color, Session session, int key)
    {
        if(localInputControllerIsPresent)
        {
            Debug.LogError("Only one local input controller can be present at a time!");
            return null;
        }
        if (ViewportController.Instance == null)
        {
            Debug.LogError("Local input controller needs a viewport controller to be present");
            return null;
        }
        GameObject newObj = new GameObject("Local Input Controller");
        FungiLocalInputController newController = newObj.AddComponent<FungiLocalInputController>();
        newController.InitNew(playerName, color, session, key);
        Debug.Log("Setting localInputControllerIsPresent to True");
        localInputControllerIsPresent = true;
        FungiLocalInputController.Instance = newController;

        return newController;
    }

    /// <summary>
    /// Order matters: subscribe to session blocking, then create the input detector and hotkeys,
    /// then the non-web UI and magnifier, and request a fungi last if none exists.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        Debug.Log("FungiLocalInputController:start");
        session.OnBlock += OnSessionBlock;
        // Copies the session's current state so the controller starts consistent before any
        // OnBlock event arrives.
        Blocked = session.Blocked;
        SpawnRange2.Create(this, session);

        // Unity runs Start before the first Update, so inputDetection is set by the time Update
        // calls Detect.
        this.inputDetection = session.UseTouchInput ? (UnitInputDetection)new UnitTouchInputDetection(this, this.Fog, session.UnitManager) : new UnitMouseInputDetection(this, this.Fog, session.UnitManager);
        ViewportHotkeys = global::ViewportHotkeys.Create(this, ViewportController.Instance);
        ViewportHotkeys.OnSaveLock += onSaveLock;
        ViewportHotkeys.OnMoveToLock += onMoveToLock;
        ViewportHotkeys.OnOverviewStart += onOverviewStart;
        ViewportHotkeys.OnOverviewEnd += onOverviewEnd;

        WebUI = session.WebUI;

        // Without WebUI, notifications, the chat console and the leaderboard are built here, and
        // OnGUI draws the hover panels.
        if (!WebUI)
        {
            SimpleNotifications.Instance.AttatchToController(this, session);
            CreateChatConsole();
            SimpleLeaderboard.Create(session, this);
        }

        MyMagnifier = Magnifier.Create(this);

        if (fungi == null)
        {
            RequestSpawnFungi(false);
        }
    }

    /// <summary>
    /// Removes every subscription made in Start and clears the static flag and Instance, so a later
    /// Create can succeed.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (session != null)
        {
            session.OnBlock -= OnSessionBlock;
        }

        if (ViewportHotkeys != null)
        {
            ViewportHotkeys.OnSaveLock -= onSaveLock;
            ViewportHotkeys.OnMoveToLock -= onMoveToLock;
            ViewportHotkeys.OnOverviewStart -= onOverviewStart;
            ViewportHotkeys.OnOverviewEnd -= onOverviewEnd;
        }

        if (inputDetection != null)
        {
            inputDetection.Destroy();
        }
        Debug.Log("Setting localInputControllerIsPresent to False");
        localInputControllerIsPresent = false;
        FungiLocalInputController.Instance = null;
    }

    /// <summary>
    /// Virtual so a subclass can supply a different chat setup.
    /// </summary>
    protected virtual void CreateChatConsole()
    {
        SimpleChat.CreateConsoleOnly(session);
    }
    /// <summary>
    /// Fog is assigned in either branch, so later code can rely on it being non-null.
    /// </summary>
    protected override void CreateFogAndBlobPool()
    {
        if(session.Mods.Fog)
        {
            this.Fog = global::Fog.CreateAndAttatch(session.Terrain, this, session);
        }else
        {
            this.Fog = global::Fog.CreateNoFog(this);
        }

        this.BlobPool = BlobManager.Create(this.session, this);

        if (GameOptions.BurstRipples)
        {
            this.RippleManager = RippleManager.Create(this.session.UnitManager);
        }
    }

    /// <summary>
    /// The camera moves to the spawn point at start zoom before spawning. If the base spawn fails,
    /// null is returned and no fungi events are subscribed.
    /// </summary>
    public override Fungi ExecuteSpawnFungi(Vector2 worldPos, int energy, Color color, int fungiKey, int nodeKey)
    {
        ViewportController.Instance.ScrollToImmediately(worldPos, GameConstants.StartZoom);
        if (base.ExecuteSpawnFungi(worldPos, energy, color, fungiKey, nodeKey) == null)
        {
            return null;
        }
        if (fungi.GetLargestNode() == null)
        {
            Debug.Log("Fungi null");
        }



        fungi.NodeIsLeeched += onFungiNodeIsLeeched;
        fungi.NodeWillDestroy += onFungiNodeWillDestroy;
        fungi.GrabbedPU += onGrabbedPU;
        // A fresh fungi starts out of checkmate, which also stops a pending autoKill from firing.
        checkmate = false;

        return fungi;
    }

    /// <summary>
    /// Skipped while checkmate is already set or the fungi has one node or none.
    /// </summary>
    private void onFungiNodeWillDestroy(Node node)
    {
        if (!checkmate)
        {
            if (fungi != null && fungi.Nodes.Count > 1)
            {
                checkCheckMate();
            }
        }
    }

    private void onFungiNodeIsLeeched(Node leechedNode, Node leechedBy)
    {
        if (!checkmate)
        {
            checkCheckMate();
        }
    }

    /// <summary>
    /// Forces hover onto the node now holding the powerup, so the hover UI follows it.
    /// </summary>
    private void onGrabbedPU(Powerup powerup)
    {
        if (OnPowerupGrab != null)
            OnPowerupGrab(powerup);
        if (powerup.CurrentNode != null)
            inputDetection.ForceHover(powerup.CurrentNode,powerup.CurrentNode.Position);
    }
    /// <summary>
    /// Checkmate means no node is free: each one is leeching, leeched, or returning to or in the
    /// pool. Example: node A leeching and node B leeched gives checkmate; adding an idle node C
    /// does not. With zero nodes the loop never runs, so allLeeching stays true.
    /// </summary>
    private void checkCheckMate()
    {
        if (fungi == null)
            return;
        bool allLeeching = true;
        foreach (Node node in fungi.Nodes)
        {
            if (!node.IsLeeching && !node.IsLeeched && !node.IsReturningToPoolOrInPool)
            {
                allLeeching = false;
                break;
            }
        }

        if (allLeeching)
        {
            if (spawnHandle != null)
            {
                spawnHandle.Abort();
                spawnHandle = null;
            }
            checkmate = true;
            if (OnCheckmate != null)
                OnCheckmate();
            StartCoroutine(autoKill());
        }
    }
    /// <summary>
    /// Waits in scaled time, then kills only if no new spawn has cleared checkmate in the meantime.
    /// </summary>
    IEnumerator autoKill()
    {
        yield return new WaitForSeconds(GameConstants.AutoKillDelay);
        if (checkmate)
            RequestKill();
    }
    protected void OnSessionBlock(bool blocked)
    {
        Blocked = blocked;
    }

    #region Input Events

    /// <summary>
    /// OnUpgraded fires only when the request reports success.
    /// </summary>
    public void OnRangeUpgradeButtonClick(Node node)
    {
        if (Blocked)
            return;
        if (RequestUpgradeNodeRange(node))
        {
            if (OnUpgraded != null)
                OnUpgraded();
        }
    }

    /// <summary>
    /// hoveringBurst is cleared even if the burst fails, so Detect stops treating a button as
    /// hovered.
    /// </summary>
    public void OnBurstButtonClick(Node node)
    {
        if (Blocked)
            return;
        if (RequestBurst(node))
        {
            if (OnBursted != null)
                OnBursted(true);
        }
        hoveringBurst = false;
    }

    public void OnAnchorButtonClick(Node node)
    {
        if (Blocked)
            return;
        if (RequestAnchor(node))
        {
            if (OnAnchored != null)
                OnAnchored();
        }
        hoveringAnchor = false;
    }

    /// <summary>
    /// Shows the spawn cursor as soon as the button is pressed, before any drag starts.
    /// </summary>
    public void OnNodeLeftMouseDown(Node node)
    {
        if (spawnHandle == null && node.CanSpawn)
        {
            DecideCursor(true);
        }
    }

    /// <summary>
    /// On an owned anchor, every axon is detached before listeners are notified.
    /// </summary>
    public void OnNodeRightMouseDown(Node node)
    {
        if (Blocked)
            return;
        if (fungi == null)
            return;
        if (node.IsAnchor && IsOwned(node))
        {
            // detach all with reverse for loop
            // to avoid having to check the node anchorvalidate state each detach that triggers recalculate()
            for (int i = node.Axons.Count - 1; i >= 0; i--)
            {
                RequestDetachAxon(node.Axons[i]);
            }
        }
        if (OnNodeRightMouseDown_e != null)
            OnNodeRightMouseDown_e();
    }

    public void OnNodeLeftMouseUp(Node node)
    {
        if (spawnHandle == null)
        {
            DecideCursor();
        }
    }

    /// <summary>
    /// A drag starts only with no active handle, from a node of this fungi that can spawn a handle.
    /// The 0.1 s refresh coroutine and edge scrolling start with it.
    /// </summary>
    public void OnNodeDragStart(Node node, Vector2 worldPos, bool powerup)
    {
        if (Blocked)
            return;

        if (spawnHandle == null)
        {
            if (node.CanSpawnHandle && node.Fungi == this.Fungi)
            {
                spawnHandle = new InputSpawnHandle(node, powerup, true, this, worldPos, onSpawnFinished, session);

                StartCoroutine(refreshSpawnHandle());
                // Ends the owned node hover first, so its hover-end events fire before
                // OnSpawnStart.
                if (IsOwned(hoveredNode))
                {
                    OnNodeHoverEnd(hoveredNode);
                }
                if (OnSpawnStart != null)
                    OnSpawnStart(spawnHandle);

                DecideCursor();
                ViewportController.Instance.EdgeScrollEnabled = true;
            }
        }
        else
        {
            Debug.LogWarning("OnNodeDragStart: spawnHandle != null");
        }
    }
    /// <summary>
    /// A long enough drag moves the handle to the release point and finishes it; a short one aborts
    /// it. Either way the cursor is updated and edge scrolling is turned off.
    /// </summary>
    public void OnNodeDragEnd(Node node, Vector2 worldPos, bool dragWasLongerThanMinDuration)
    {
        if (Blocked)
            return;

        if (spawnHandle != null)
        {
            if (spawnHandle.Origin != node)
            {
                Debug.LogWarning("OnNodeDragEnd: spawnHandle origin doesn't match");
            }

            if (dragWasLongerThanMinDuration)
            {
                spawnHandle.DragTo(worldPos);
                InputSpawnHandleResult result = spawnHandle.Finish();
                // Spawn options take precedence; invert options are used only when no spawn was
                // produced and they ask for an invert.
                if (result.SpawnOptions != null)
                {
                    RequestSpawnOptions(result.SpawnOptions);
                }
                else if (result.InvertOptions != null && result.InvertOptions.ShouldInvert)
                {
                    Axon axon;
                    // The axon may be gone by now. Going through OnAxonClick applies the same
                    // ownership and CanInvert checks as a direct click.
                    if (session.UnitManager.AllAxons.TryGetValue(result.InvertOptions.AxonKey, out axon))
                        OnAxonClick(axon);
                }
            }
            else
            {
                spawnHandle.Abort();
            }


            DecideCursor();
            ViewportController.Instance.EdgeScrollEnabled = false;
        }
    }


    public void OnNodeDrag(Node node, Vector2 worldPos)
    {
        if (Blocked)
            return;

        if (spawnHandle != null)
        {
            spawnHandle.DragTo(worldPos);
        }
    }

    /// <summary>
    /// During a drag an owned node is not recorded as hovered, while other players' nodes always
    /// are.
    /// </summary>
    public void OnNodeHoverStart(Node node)
    {
        if (Blocked)
            return;
        if (fungi == null)
            return;

        if (IsOwned(node))
        {

            if (spawnHandle == null)
            {
                if (node.IsHoldingPowerup)
                {
                    OnPowerupUIStart(node);
                }
                hoveringBurst = false;
                hoveringAnchor = false;
                hoveringUpgrade = false;
                if (OnOwnedNodeHoverStart_e != null)
                    OnOwnedNodeHoverStart_e(node);

                hoveredNode = node;
                DecideCursor();
            }
            else
            {
                Debug.Log("HOVERSTART SPAWNHANDLE NOT NULL");
            }
        }
        else
        {
            hoveredNode = node;
            if (OnOtherNodeHoverStart_e != null)
                OnOtherNodeHoverStart_e(node);
            DecideCursor();
        }
    }
    /// <summary>
    /// Acts only if something is hovered. Ownership is checked on the node passed in, not on the
    /// stored one.
    /// </summary>
    public void OnNodeHoverEnd(Node node)
    {
        if (Blocked)
            return;
        if (hoveredNode != null)
        {
            hoveredNode = null;
            hoveredNodeHasPowerup = false;
            if (IsOwned(node))
            {
                if (node.IsHoldingPowerup)
                {
                    OnPowerupUIEnd(node);
                }

                if (OnOwnedNodeHoverEnd_e != null)
                    OnOwnedNodeHoverEnd_e(node);
            }
            else
            {
                if (OnOtherNodeHoverEnd_e != null)
                    OnOtherNodeHoverEnd_e(node);
            }
            DecideCursor();
        }
    }

    /// <summary>
    /// Remembers the powerup whose renderer got StartHover, so EndHover reaches the same one even
    /// after the node drops it.
    /// </summary>
    bool hoveredNodeHasPowerup = false;
    Powerup hoveredUIPowerup;
    private void OnPowerupUIStart(Node node)
    {
        hoveredNodeHasPowerup = true;
        hoveredUIPowerup = node.HoldingPowerup;
        node.HoldingPowerup.SharedRenderer.StartHover();
    }

    private void OnPowerupUIEnd(Node node)
    {
        hoveredNodeHasPowerup = false;
        if (hoveredUIPowerup != null)
        {
            hoveredUIPowerup.SharedRenderer.EndHover();
            hoveredUIPowerup = null;
        }
    }

    /// <summary>
    /// Only owned axons are tracked; hovering over others does nothing.
    /// </summary>
    public void OnAxonHoverStart(Axon axon)
    {
        if (Blocked)
            return;
        if (fungi == null)
            return;

        if (IsOwned(axon))
        {
            hoveredAxon = axon;
            if (OnOwnedAxonHoverStart_e != null)
                OnOwnedAxonHoverStart_e(axon);
            DecideCursor();
        }
    }
    public void OnAxonHoverEnd(Axon axon)
    {
        if (Blocked)
            return;
        if (IsOwned(axon))
        {
            hoveredAxon = null;
            if (OnOwnedAxonHoverEnd_e != null)
                OnOwnedAxonHoverEnd_e(axon);
            DecideCursor();
        }
    }

    /// <summary>
    /// An owned axon that cannot invert raises OnCantInvertAxon instead.
    /// </summary>
    public void OnAxonClick(Axon axon)
    {
        if (Blocked)
            return;
        if (IsOwned(axon))
        {
            if (axon.CanInvert)
            {
                RequestInvertAxon(axon);
            }
            else
            {
                if (OnCantInvertAxon != null)
                    OnCantInvertAxon(axon);
            }
        }
    }
    public void OnAxonRightClick(Axon axon)
    {
        if (Blocked)
            return;
        if (IsOwned(axon))
        {
            RequestDetachAxon(axon);
        }
    }

    public void OnAxonDetachButtonClick(Axon axon)
    {
        if (Blocked)
            return;
        if (IsOwned(axon))
        {
            RequestDetachAxon(axon);
        }
    }

    /// <summary>
    /// Here OnBursted gets false, unlike the button path, and it is raised without checking
    /// RequestBurst's result.
    /// </summary>
    public void OnNodeRightMouseUp(Node node)
    {
        if (Blocked)
            return;
        if (IsOwned(node))
        {
            if (node.CanBurst)
            {
                RequestBurst(node);
                if (OnBursted != null)
                    OnBursted(false);
            }
            else
            {
                if (OnCantBurst != null)
                    OnCantBurst(node);
            }
        }
    }

    public void OnFoodHoverStart(Food food)
    {
        if (Blocked)
            return;
        // Leeched food is not tracked as hovered.
        if (food.IsLeeched)
        {
            return;
        }
        hoveredFood = food;
        if (OnFoodHoverStart_e != null)
            OnFoodHoverStart_e(food);
    }
    public void OnFoodHoverEnd(Food food)
    {
        if (Blocked)
            return;
        hoveredFood = null;
        if (OnFoodHoverEnd_e != null)
            OnFoodHoverEnd_e(food);
    }

    public void OnPowerupHoverStart(Powerup powerup)
    {
        if (Blocked)
            return;
        hoveredPowerup = powerup;
        if (OnPowerupHoverStart_e != null)
            OnPowerupHoverStart_e(powerup);

    }

    public void OnPowerupHoverEnd(Powerup powerup)
    {
        if (Blocked)
            return;
        hoveredPowerup = null;
        if (OnPowerupHoverEnd_e != null)
            OnPowerupHoverEnd_e(powerup);

    }
    /// <summary>
    /// The three button-hover flags are combined in Update and passed to Detect.
    /// </summary>
    bool hoveringUpgrade = false;
    public void onRangeUpgradeButtonStartHover(Node node)
    {
        if (OnRangeUpgradeButtonHoverStart != null)
            OnRangeUpgradeButtonHoverStart(node);
        hoveringUpgrade = true;
    }

    public void onRangeUpgradeButtonEndHover(Node node)
    {
        if (OnRangeUpgradeButtonHoverEnd != null)
            OnRangeUpgradeButtonHoverEnd(node);
        hoveringUpgrade = false;
    }

    bool hoveringBurst = false;
    public void onBurstButtonStartHover(Node node)
    {
        hoveringBurst = true;
    }

    public void onBurstButtonEndHover(Node node)
    {
        hoveringBurst = false;
    }

    bool hoveringAnchor = false;
    public void onAnchorButtonStartHover(Node node)
    {
        if (OnAnchorButtonHoverStart != null)
            OnAnchorButtonHoverStart(node);
        hoveringAnchor = true;
    }

    public void onAnchorButtonEndHover(Node node)
    {
        if (OnAnchorButtonHoverEnd != null)
            OnAnchorButtonHoverEnd(node);
        hoveringAnchor = false;
    }

    #endregion

    /// <summary>
    /// Callback passed to InputSpawnHandle. OnSpawnEnd still receives the handle before it is set
    /// to null; nulling it ends refreshSpawnHandle, and the forced detection re-evaluates what is
    /// under the pointer.
    /// </summary>
    private void onSpawnFinished()
    {
        if (hoveredNodeHasPowerup)
        {
            OnPowerupUIEnd(spawnHandle.Origin);
        }

        if (OnSpawnEnd != null)
            OnSpawnEnd(spawnHandle);
        spawnHandle = null;
        inputDetection.ForceNewDetection();
    }

    /// <summary>
    /// Without the polished UI, the hover panels are drawn here through UI.Hovers.
    /// </summary>
    private void OnGUI()
    {
        // Priority order: the spawn preview, then the owned node panel with its button callbacks,
        // then another player's node, food, and powerup.
        if (WebUI || Blocked) return;
        if (spawnHandle != null) Hovers.DrawSpawningNode(spawnHandle.SpawnVirtualNode);
        else if (hoveredNode != null && IsOwned(hoveredNode)) Hovers.DrawOwnedNode(hoveredNode, OnBurstButtonClick, OnRangeUpgradeButtonClick, OnAnchorButtonClick, onRangeUpgradeButtonStartHover, onRangeUpgradeButtonEndHover, onBurstButtonStartHover, onBurstButtonEndHover, onAnchorButtonStartHover, onAnchorButtonEndHover);
        else if (hoveredNode != null) Hovers.DrawOtherNode(hoveredNode);
        else if (hoveredFood != null) Hovers.DrawFood(hoveredFood);
        else if (hoveredPowerup != null) Hovers.DrawPowerup(hoveredPowerup);
    }

    /// <summary>
    /// Uses real time, so the refresh rate does not depend on Time.timeScale. The loop ends once
    /// spawnHandle is null.
    /// </summary>
    IEnumerator refreshSpawnHandle()
    {
        while (spawnHandle != null)
        {
            spawnHandle.Update();
            yield return new WaitForSecondsRealtime(0.100f);
        }
    }

    protected void Update()
    {
        // The first flag tells the detector whether any node button is hovered.
        this.inputDetection.Detect((hoveringBurst || hoveringUpgrade || hoveringAnchor), hoveredNodeHasPowerup);

        // Keeps the powerup hover UI in step when the hovered node picks up or loses a powerup.
        if (hoveredNode != null && IsOwnedAndCanSpawn(hoveredNode))
        {
            if (hoveredNode.IsHoldingPowerup && !hoveredNodeHasPowerup)
            {
                OnPowerupUIStart(hoveredNode);
            }
            else if (!hoveredNode.IsHoldingPowerup && hoveredNodeHasPowerup)
            {
                OnPowerupUIEnd(hoveredNode);
            }
        }
    }

    /// <summary>
    /// Non-node units are range-checked with squared distances; example: originRange 3 gives a
    /// limit of 9, so a unit 4 away (16) returns null, while nodes skip this check. Leeched food
    /// maps to its leecher, and a leeched powerup that has arrived maps to its node. Another
    /// player's node maps to its leecher, or to our node if it leeches one of ours.
    /// </summary>
    public EnergyUnit findTargetUnit(Vector2 worldPos, Vector2 originPos, float originRange)
    {
        EnergyUnit unit = session.UnitManager.Query.ClosestSelectableUnit(worldPos, GameConstants.InputTargetUnitSearchRange);
        if (unit == null)
        {
            return null;
        }
        Powerup pu;
        if(unit.UnitType != BaseUnit.UnitTypes.Node && Util.Math.DistanceSquared(originPos,unit.Position) > originRange*originRange)
        {
            return null;
        }
        if (unit.UnitType == BaseUnit.UnitTypes.Powerup)
        {
            if (unit.IsLeeched)
            {
                pu = unit as Powerup;
                if (pu.State == Powerup.PowerupState.Arrived)
                {
                    return pu.CurrentNode;
                }
                else
                {
                    return pu;
                }
            }
            return unit;
        }
        else if (unit.UnitType == BaseUnit.UnitTypes.Food)
        {
            if (!unit.IsLeeched)
                return unit;
            return unit.LeechedBy;
        }

        Node node = unit as Node;

        if (node.Fungi == this.fungi)
        {
            return node;
        }
        else if (node.IsLeeched)
        {
            return node.LeechedBy;
        }
        else if (node.IsLeeching && node.LeechingFrom.UnitType == BaseUnit.UnitTypes.Node && (node.LeechingFrom as Node).Fungi == this.fungi)
        {
            return node.LeechingFrom;
        }
        else if (!node.IsLeeched)
        {
            return node;
        }
        else
        {
            return node.LeechedBy;
        }
    }
    /// <summary>
    /// Food and powerups are never owned; any other non-axon unit is treated as a Node.
    /// </summary>
    public bool IsOwned(BaseUnit unit)
    {
        if (unit == null || unit.UnitType == BaseUnit.UnitTypes.Food || unit.UnitType == BaseUnit.UnitTypes.Powerup)
        {
            return false;
        }
        if (unit.UnitType == BaseUnit.UnitTypes.Axon)
        {
            return (unit as Axon).Fungi == fungi;
        }
        Node node = (unit as Node);
        return node.Fungi == fungi;
    }

    /// <summary>
    /// The compiler picks this overload for Node arguments, skipping the type checks.
    /// </summary>
    public bool IsOwned(Node unit)
    {
        if (unit == null)
        {
            return false;
        }

        return unit.Fungi == fungi;
    }
    public bool IsOwned(Axon unit)
    {
        return unit != null && unit.Fungi == fungi;
    }
    /// <summary>
    /// True only for a Node of this fungi that can start a spawn handle.
    /// </summary>
    public bool IsOwnedAndCanSpawn(BaseUnit unit)
    {
        if (unit == null || unit.UnitType != BaseUnit.UnitTypes.Node)
        {
            return false;
        }
        Node node = (unit as Node);
        return node.CanSpawnHandle && node.Fungi == fungi;
    }
}
