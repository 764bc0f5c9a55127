/*
 * Collects short on-screen messages into a bounded, oldest-first list, each stamped with Time.time
 * and dropped once older than its Duration. The messages come from logging, the console, map
 * generation, chat and game events. One instance is kept through the static Instance property,
 * which creates it on demand, and Awake destroys any later copy. Start hooks the global log and
 * console sources and starts the cleanup coroutine. AttatchToController hooks a controller and its
 * session, and OnDestroy unhooks everything it may have hooked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class SimpleNotifications : MonoBehaviour
{
    public partial class Notification
    {
        /// <summary>
        /// Game time at push; IsTimedOut measures age from it.
        /// </summary>
        public float PushedTime;
        public string Message;
        public bool Clickable;
        public Vector2 WorldPos;
        /// <summary>
        /// True once more than Duration seconds of Time.time have passed, e.g. pushed at 3.0 with
        /// Duration 10 it times out after 13.0. Time.time follows Time.timeScale, so nothing
        /// expires while time is paused.
        /// </summary>
        public bool IsTimedOut
        {
            get
            {
                return Time.time - PushedTime > Duration;
            }
        }
        /// <summary>
        /// Default lifetime in seconds; the handlers here never change it.
        /// </summary>
        public float Duration = 10f;
    }
    /// <summary>
    /// Ordered oldest first, because addNotification appends and evicts from index 0.
    /// </summary>
    List<Notification> Notifications = new List<Notification>();
    /// <summary>
    /// These three flags choose which FungiLogger types OnNetworkLog posts; all start false, so log
    /// messages are dropped until one is set.
    /// </summary>
    public bool LogNetwork;

    public bool LogNetworkError;

    public bool LogNetworkWarningAndRecovery;
    /// <summary>
    /// Upper bound on held notifications, enforced in addNotification.
    /// </summary>
    const int MaxNotifications = 25;

    /// <summary>
    /// Stored by AttatchToController so OnDestroy can remove the same handlers.
    /// </summary>
    protected FungiController controller;
    protected Session session;
    protected Network.NetworkClientSession clientSession;
    /// <summary>
    /// True when the attached controller is a FungiLocalInputController; leech messages then say
    /// "you" instead of the victim's name.
    /// </summary>
    bool forLocalPlayer;

    
    private static SimpleNotifications _instance;
    /// <summary>
    /// Reading creates the object on first use; the setter exists so OnDestroy can clear the
    /// reference.
    /// </summary>
    public static SimpleNotifications Instance
    {
        get
        {
            if (_instance == null)
            {
                Create();
            }
            return _instance;
        }
        set
        {
            _instance = value;
        }
    }

    /// <summary>
    /// AddComponent runs the new component's Awake at once, and Awake assigns _instance, so
    /// Instance returns it right after this call.
    /// </summary>
    public static void Create()
    {
        if (_instance != null)
        {
            return;
        }
        GameObject HUDObject = new GameObject("SimpleNotifications");
        SimpleNotifications hud = HUDObject.AddComponent<SimpleNotifications>();
    }

    /// <summary>
    /// The first instance wins; a later copy destroys its whole GameObject, and its OnDestroy
    /// leaves _instance alone because it isn't the stored one.
    /// </summary>
    void Awake()
    {
        if (_instance != null)
        {
            Destroy(this.gameObject);
            return;
        }
        _instance = this;
    }

    /// <summary>
    /// Unsubscribes from every source to avoid callbacks into a destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        if (controller != null)
        {
            controller.DidSpawnFungi -= myControllerSpawnedFungi;
            controller.WillDestroy -= myControllerWillDestroy;
            if (controller.Fungi != null) controller.Fungi.NodeIsLeeched -= myNodeIsLeechedBy;
            // Lets go of a local controller's viewport hotkeys as the controller's own destroy does.
            myControllerWillDestroy(controller);
        }

        if (session != null)
        {
            session.UnitManager.OnFungiWillDestroy -= OnFungiWillDie;
            session.OnNewControllerListeners -= OnNewController;
            session.ControllerWillBeRemovedListeners -= OnControllerWillDestroy;
            session.ControllerDidSpawnFungiListeners -= OnFungiDidSpawn;
            session.Terrain.OnMapReady -= OnMapReady;
            session.Terrain.OnMapFailed -= OnMapFailed;
            session.Terrain.OnMapProgress -= OnMapProgress;
        }

        if (clientSession != null)
        {
            clientSession.OnChatMessageReceivedEvent -= onSessionChatMessage;
        }

        FungiLogger.OnGlobalLog -= OnNetworkLog;
        Console.OnConsoleMessage -= OnConsoleMessage;
        // Clears the static reference so the next call to Instance builds a fresh object; a
        // duplicate that Awake destroyed leaves the living instance in place.
        if (_instance == this)
            SimpleNotifications.Instance = null;
    }

    /// <summary>
    /// When 25 are held, the oldest at index 0 is dropped before appending, so a 26th push evicts
    /// the first and the count stays at 25.
    /// </summary>
    void addNotification(Notification notification)
    {
        if (Notifications.Count >= MaxNotifications)
            Notifications.RemoveAt(0);
        Notifications.Add(notification);
    }

    /// <summary>
    /// These sources don't depend on a session, so console and log messages appear even if
    /// AttatchToController is never called. The coroutine stops when this object is destroyed.
    /// </summary>
    void Start()
    {
        FungiLogger.OnGlobalLog += OnNetworkLog;
        Console.OnConsoleMessage += OnConsoleMessage;
        StartCoroutine(Cleaner());
    }

    /// <summary>
    /// Every console message is posted in ConsoleColor, with no flag to filter it.
    /// </summary>
    void OnConsoleMessage(string msg)
    {
        var notification = new Notification()
        {
            PushedTime = Time.time,
            Clickable = false,
            Message = Util.ColorHelper.EncloseRichTextColor(msg, ConsoleColor)
        };
        addNotification(notification);
    }

    /// <summary>
    /// Maps the log type to a color and its enabling flag. Warning and Recovery share one flag, and
    /// any other type falls to the default LogNetwork pair.
    /// </summary>
    void OnNetworkLog(string msg, FungiLogger.LogType logType)
    {
        Color color;
        bool shouldLog;
        switch (logType)
        {
            case FungiLogger.LogType.Warning:
                color = LogNetworkWarningColor;
                shouldLog = LogNetworkWarningAndRecovery;
                break;

            case FungiLogger.LogType.Recovery:
                color = LogNetworkRecoveryColor;
                shouldLog = LogNetworkWarningAndRecovery;
                break;

            case FungiLogger.LogType.Error:
                color = LogNetworkErrorColor;
                shouldLog = LogNetworkError;
                break;

            default:
                color = LogNetworkColor;
                shouldLog = LogNetwork;
                break;
        }
        if (!shouldLog) return;
        var notification = new Notification()
        {
            PushedTime = Time.time,
            Clickable = false,
            Message = Util.ColorHelper.EncloseRichTextColor(msg, color)
        };
        addNotification(notification);
    }
    
    /// <summary>
    /// Stores the controller and session for the handlers and OnDestroy, then subscribes to them.
    /// Viewport hotkey events are hooked only for a local controller that has hotkeys. For a local
    /// controller the left-the-game flag is also reset, so death and leave messages resume.
    /// </summary>
    public void AttatchToController(FungiController controller, Session session)
    {
        this.session = session;
        this.controller = controller;
        this.forLocalPlayer = controller is FungiLocalInputController;
        Debug.Log("SimpleNotifications attatched");
        controller.DidSpawnFungi += myControllerSpawnedFungi;
        controller.WillDestroy += myControllerWillDestroy;
        if (forLocalPlayer)
        {
            myControllerLeftTheGame = false;
            var localController = controller as FungiLocalInputController;
            if (localController.ViewportHotkeys != null)
            {
                localController.ViewportHotkeys.OnSaveLock += OnVpLockSave;
                localController.ViewportHotkeys.OnMoveToLock += OnVpLockMove;
                localController.ViewportHotkeys.OnInvalidLockCall += OnVpLockInvalid;
            }
        }
        session.UnitManager.OnFungiWillDestroy += OnFungiWillDie;
        session.OnNewControllerListeners += OnNewController;
        session.ControllerWillBeRemovedListeners += OnControllerWillDestroy;
        session.ControllerDidSpawnFungiListeners += OnFungiDidSpawn;
        session.Terrain.OnMapReady += OnMapReady;
        session.Terrain.OnMapFailed += OnMapFailed;
        session.Terrain.OnMapProgress += OnMapProgress;
        // The cast gives null for sessions that aren't network client sessions, so chat is hooked
        // only when there is a client session.
        clientSession = session as Network.NetworkClientSession;
        if (clientSession != null)
        {
            clientSession.OnChatMessageReceivedEvent += onSessionChatMessage;
        }
    }

    /// <summary>
    /// Resetting prevMapProgress lets the next generation post from its first progress value.
    /// </summary>
    void OnMapReady()
    {
        prevMapProgress = -1;
        var notification = new Notification()
        {
            PushedTime = Time.time,
            Message = "Map generation done",
        };
        addNotification(notification);
    }

    void OnMapFailed()
    {
        prevMapProgress = -1;
        var notification = new Notification()
        {
            PushedTime = Time.time,
            Message = "Map generation failed, size might exceed GPU texture size limit",
        };
        addNotification(notification);
    }

    /// <summary>
    /// Starting at -1 makes the first check pass for any progress above -0.9, so a first report of
    /// 0 posts "0%".
    /// </summary>
    float prevMapProgress = -1;

    void OnMapProgress(float progress)
    {
        // Posts only when progress has risen by more than 0.1 since the last post, so 0.05, 0.16
        // and 0.27 post 5% and 16% but skip 27%. A finished or failed map resets prevMapProgress,
        // so the next map generation posts from its start.
        if (progress - prevMapProgress > 0.1f)
            prevMapProgress = progress;
        else
            return;
        // FloorToInt rounds down, so 0.999 reads 99% and only 1.0 reads 100%.
        var notification = new Notification()
        {
            PushedTime = Time.time,
            Message = "Generating map: " + Mathf.FloorToInt(progress * 100f) + "%"
        };
        addNotification(notification);
    }

    /// <summary>
    /// The sender's name is bold in their fungi color, or black if they have no fungi. It becomes
    /// "You" when the sender's key matches the attached controller's key; the message text follows
    /// in default color.
    /// </summary>
    void onSessionChatMessage(FungiController fromController, string message)
    {
        Color color = Color.black;
        if(fromController.Fungi != null)
        color = fromController.Fungi.Color;
        string name = fromController.PlayerName;
        if(controller != null)
        if(fromController.Key == controller.Key)
        {
            name = "You";
        }
        var notification = new Notification()
        {
            PushedTime = Time.time,
            Message = Util.ColorHelper.EncloseRichTextColor("<b>"+ name + "</b>", color) + ": " + message
        };
        addNotification(notification); 
    }

    /// <summary>
    /// Set once the local controller is being destroyed; OnFungiWillDie and OnControllerWillDestroy
    /// post nothing after that.
    /// </summary>
    bool myControllerLeftTheGame = false;
    /// <summary>
    /// Does nothing for non-local controllers. OnDestroy also calls it to release the local
    /// controller's hotkey handlers.
    /// </summary>
    void myControllerWillDestroy(FungiController controller)
    {
        var localController = controller as FungiLocalInputController;
        if(localController != null)
        {
            myControllerLeftTheGame = true;
            if (localController.ViewportHotkeys != null)
            {
                Debug.Log("unsubbing vp lock");
                localController.ViewportHotkeys.OnSaveLock -= OnVpLockSave;
                localController.ViewportHotkeys.OnMoveToLock -= OnVpLockMove;
                localController.ViewportHotkeys.OnInvalidLockCall -= OnVpLockInvalid;
            }
        }
    }

    /// <summary>
    /// Leech events are hooked only when the session's LeechNotifications mod is on, the same
    /// condition OnFungiWillDie uses to unhook them.
    /// </summary>
    void myControllerSpawnedFungi(FungiController fController, Fungi fungi)
    {
        if(fController != controller)
        {
            Debug.LogWarning("My controller spawned fungi isn't my controller!");
            return;
        }
        if(session.Mods.LeechNotifications)
            fungi.NodeIsLeeched += myNodeIsLeechedBy;
    }

    /// <summary>
    /// The only notification here marked Clickable, carrying the leeched node's position in
    /// WorldPos. The leecher's name appears in their color, and the victim is "you" for a local
    /// player or otherwise their name.
    /// </summary>
    void myNodeIsLeechedBy(Node leeched, Node leecher)
    {
        var notification = new Notification()
        {
            PushedTime = Time.time,
            Clickable = true,
            WorldPos = leeched.Position,

            Message = Util.ColorHelper.EncloseRichTextColor("<b>" + leecher.Fungi.PlayerName + "</b>", leecher.Fungi.Color)
                        + "<color=black>" + " is leeching from" + "</color>" + " "
                        + "<b>" + Util.ColorHelper.EncloseRichTextColor(this.forLocalPlayer ? "you" : leeched.Fungi.PlayerName , leeched.Fungi.Color) + "</b>"
                        + "<color=black>!" + "</color>",
        };
        this.addNotification(notification);
    }

    /// <summary>
    /// Compares with controller.Fungi, so AttatchToController must have run first. The local
    /// player's defeat reads "You have been defeated!" and also drops its leech subscription;
    /// anyone else's reads "&lt;name&gt; has been defeated!".
    /// </summary>
    void OnFungiWillDie(Fungi defeatedFungi)
    {
        if (myControllerLeftTheGame)
            return;

        var fromLocal = defeatedFungi == controller.Fungi;
        if(fromLocal && session.Mods.LeechNotifications) defeatedFungi.NodeIsLeeched -= myNodeIsLeechedBy;

        string body = fromLocal ? "<b>" + Util.ColorHelper.EncloseRichTextColor("You", defeatedFungi.Color) + "</b>"+ "<color=black>" + " have been defeated!" + "</color> " 
            :  "<b>" + Util.ColorHelper.EncloseRichTextColor(defeatedFungi.PlayerName, defeatedFungi.Color) + "</b>"+ "<color=black>" + " has been defeated!" + "</color> ";
        var notification = new Notification()
        {
            PushedTime = Time.time,
            Clickable = false,
            Message = body
        };
        addNotification(notification);
    }

    /// <summary>
    /// Chooses "You have spawned!" when the spawning controller is the attached one, otherwise
    /// "&lt;name&gt; has spawned!", in the fungi's color.
    /// </summary>
    void OnFungiDidSpawn(FungiController fController, Fungi spawnedFungi)
    {
        string body = (fController == controller) ? "<b>" + Util.ColorHelper.EncloseRichTextColor("You", spawnedFungi.Color) + "</b>"+ "<color=black>" +" have spawned!" + "</color> " 
            :  "<b>" + Util.ColorHelper.EncloseRichTextColor(spawnedFungi.PlayerName, spawnedFungi.Color) + "</b>"+ "<color=black>" + " has spawned!" + "</color> " ;
        var notification = new Notification()
        {
            PushedTime = Time.time,
            Clickable = false,
            Message = body
        };
        addNotification(notification);
    }

    /// <summary>
    /// Names are shown in black, since a new controller may not yet have a fungi color.
    /// </summary>
    void OnNewController(FungiController controller)
    {
        var notification = new Notification()
        {
            PushedTime = Time.time,
            Clickable = false,
            Message = "<b>" + Util.ColorHelper.EncloseRichTextColor(controller.PlayerName, Color.black) + "</b>"+ "<color=black>" + " has entered the game" + "</color> "
        };
        addNotification(notification);
    }

    void OnControllerWillDestroy(FungiController controller)
    {
        if (myControllerLeftTheGame)
            return;
        
        var notification = new Notification()
        {
            PushedTime = Time.time,
            Clickable = false,
            Message = "<b>" + Util.ColorHelper.EncloseRichTextColor(controller.PlayerName, Color.black) + "</b>"+ "<color=black>" + " has left the game" + "</color> "
        };
        addNotification(notification);
    }

    /// <summary>
    /// Walks backwards so RemoveAt doesn't shift entries not yet checked. Running every 0.25 s
    /// means a notification can outlive its Duration by up to that much.
    /// </summary>
    IEnumerator Cleaner()
    {
        while (true)
        {
            for (int i = Notifications.Count - 1; i >= 0; i--)
            {
                if (Notifications[i].IsTimedOut)
                {
                    Notifications.RemoveAt(i);
                }
            }

            yield return new WaitForSeconds(0.25f);
        }
    }


    //DEBUG TOOLS
    bool measured = false;
    /// <summary>
    /// Posts tick count and each fungi's calculated energy once when Ticks is a multiple of 50. The
    /// measured flag stops repeat posts while Ticks stays on that multiple across frames and clears
    /// once it moves on.
    /// </summary>
    void energyMeasureUtil()
    {
        if(session != null)
        if(session.Ticks % 50 == 0)
        {
            if (measured == false)
            {
                measured = true;
                string str = session.Ticks + " ";
                foreach(var f in session.UnitManager.AllFungi.Values)
                {
                    str += f.PlayerName + ": " + f.GetCalculatedEnergy() + " " ;
                }
                var notification = new Notification()
                {
                    PushedTime = Time.time,
                    Message = str
                };
                addNotification(notification);
            }
        }
        else
        {
            measured = false;
        }
    }

    /// <summary>
    /// Posts the saved slot number in bold.
    /// </summary>
    void OnVpLockSave(int lockNumber)
    {
        var notification = new Notification()
        {
            PushedTime = Time.time,
            Clickable = false,
            Message = "View saved at " + "<b>#" + lockNumber + "</b>"
        };
        addNotification(notification);
    }

    void OnVpLockMove(int lockNumber)
    {
        
    }

    /// <summary>
    /// Shown in orange-toned VpLockInvalidColor when the slot has no saved view or is out of range.
    /// </summary>
    void OnVpLockInvalid(int lockNumber)
    {
        var notification = new Notification()
        {
            PushedTime = Time.time,
            Clickable = false,
            Message = Util.ColorHelper.EncloseRichTextColor("No saved view at " + "<b>#" + lockNumber + "</b>" + " or out of bounds", VpLockInvalidColor)
        };
        addNotification(notification);
    }
    
    /// <summary>
    /// Shared text colors for the handlers above, components in Unity's 0 to 1 range.
    /// </summary>
    static Color LogNetworkColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
    static Color LogNetworkErrorColor = new Color(1.0f, 0.0f, 0.0f, 1.0f);
    static Color LogNetworkWarningColor = new Color(1.0f, 0.5f, 0.0f, 1.0f);
    static Color LogNetworkRecoveryColor =  new Color(0.0f, 0.8f, 0.0f, 1.0f);
    static Color VpLockInvalidColor = new Color(1f, 0.5f, 0f, 1f);
    static Color ConsoleColor = new Color(0f, 0.2f, 0.7f, 1f);
}
