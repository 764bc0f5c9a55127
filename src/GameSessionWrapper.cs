/*
 * Runs one player's connection to a game server and re-raises what happens in it as public
 * callbacks. Play sends a PlayRequest, and HandlePlayResponse retries the same queue or moves to
 * the next region's queue until it gets an OK answer; StartClient then connects, and
 * _onSessionStarts stores the session and its local controller and wires their events to this
 * object's Action fields. When the session is destroyed or announces a migration, the wrapper ends
 * the session, reconnects through MigrateConnecter or RecoverConnecter, or reports through
 * YieldError. clientSession, myController, statsSampler, IsMigrating and HasError are shared by
 * all these paths, and IsMigrating makes late request replies be dropped. Most public methods only
 * forward UI input to the controller while one exists.
 */
using System.Collections;
using System.Collections.Generic;
using Monolith.GameLiftClientAPI;
using Network;
using static Network.Commands;
using UnityEngine;

public partial class GameSessionWrapper : MonoBehaviour
{
    /// <summary>
    /// Set in OnDestroy; ConditionalCall and _conditionalCall check it so that no deferred callback
    /// starts or runs once this component is destroyed.
    /// </summary>
    bool isDestroyed = false;
    public System.Action<string> OnError;
    public System.Action OnSessionEnds;
    public System.Action<NetworkClientSession> OnSessionStarts;
    public System.Action<ClientMigrateInfo> OnBeginMigrate;

    /// <summary>
    /// Builds a new GameObject named "Client Container" with the wrapper attached; the returned
    /// component lives as long as that GameObject.
    /// </summary>
    public static GameSessionWrapper Create()
    {
        var go = new GameObject("Client Container");
        return go.AddComponent<GameSessionWrapper>();
    }

#region Chat

    /// <summary>
    /// Starting at -5 lets the first chat pass the "more than 5 seconds" check right away: at 0.1s,
    /// 0.1 - (-5) = 5.1 &gt; 5.
    /// </summary>
    float lastChatTime = -5f;
    /// <summary>
    /// Powerup types (as ints) engaged during the current session; cleared in _onSessionStarts and
    /// read by HasEngagedPowerupType and _onEngagedPU.
    /// </summary>
    HashSet<int> puTips = new HashSet<int>();

    public System.Action<JSChangeStyleData> OnPlayerStyleDataChanged;
    public System.Action OnEndMigrateSuccess;
    public System.Action OnJoining;

    #endregion

    Canvas inGameCanvas;

    // Start is called before the first frame update
    void Start()
    {
        // The handlers subscribe here and are unsubscribed in OnDestroy; both handlers only
        // forward while clientSession is non-null.
        FungiLogger.OnGlobalLog += _onGlobalLog;
        Console.OnConsoleMessage += _onConsoleMessage;
    }

    Audio.AudioHook audioHook;



    /// <summary>
    /// True while a typed command is being handed to the console, so _onConsoleMessage forwards its
    /// reply even outside DebugMode; cleared after each console message.
    /// </summary>
    bool consoleMessageWasSent = false;
    /// <summary>
    /// Counts chats since the last cooldown; every second accepted chat starts a new 5 second
    /// cooldown.
    /// </summary>
    int chatCount = 0;
    /// <summary>
    /// Non-null means a session is connected. YieldError, onClientSessionWillDestroy and a
    /// successful migrate or recover reply set it back to null.
    /// </summary>
    public NetworkClientSession clientSession = null;

    RemoteClientPlayerController myController{get; set;}

	private FungiStatsSampler statsSampler;

    /// <summary>
    /// DisconnectTimeout from the last OK play response; RecoverConnecter divides it by 1000, so it
    /// is taken as milliseconds.
    /// </summary>
    uint lastDisconnectTimeoutOption = 0;
    /// <summary>
    /// Same-queue retries; Play resets it and retryForNextQueue resets it on each queue switch.
    /// </summary>
    int retryAttempts = 0;
    /// <summary>
    /// Queue switches since the last Play; at most 3 are tried.
    /// </summary>
    int retryOnDifferentQueueAttempts = 0;
    /// <summary>
    /// Reused by every retry; retryForNextQueue overwrites its QueueName with the next region's
    /// queue.
    /// </summary>
    PlayRequest.PlayGameParams lastPlayGameParams = null;
    /// <summary>
    /// Pending delayed retry; stopped before a new one is scheduled so only one is ever waiting.
    /// </summary>
    Coroutine retryRoutine = null;
    /// <summary>
    /// The running migrate or recover coroutine; starting a new migration or recovery stops it
    /// first.
    /// </summary>
    Coroutine migrator = null;

    /// <summary>
    /// Compared with the disconnect timeout in RecoverConnecter to decide whether to wait extra
    /// before reconnecting.
    /// </summary>
    float applicationLostFocusTime = 0f;

    void OnDestroy() { 
        isDestroyed = true;
        FungiLogger.OnGlobalLog -= _onGlobalLog;
        Console.OnConsoleMessage -= _onConsoleMessage;
    }

    /// <summary>
    /// True from onClientSessionWillMigrate or onClientRecover until the new session starts or the
    /// attempt fails; replies that arrive after it is cleared are ignored.
    /// </summary>
    public bool IsMigrating { get; private set; }
    /// <summary>
    /// Set by Leave and cleared when a session starts; it sends onClientSessionWillDestroy to the
    /// normal end branch instead of recovery or error.
    /// </summary>
    public bool VoluntaryLeftGame { get; private set; }

    #region Properties
    public PlayerDataModel PlayerData { get; set; }

    #region Optional debug data
    public bool DebugMode { get; set; }
    public bool FirstTime { get; set; }
    public bool DevelopmentBuild { get; set; }
    public string RoomId { get; set; }
    public string QueueName { get; set; }
    public bool UseTouchInput { get; set; } 

    #endregion

    public bool HasFungiNow {
        get {
            return clientSession != null && myController != null && myController.Fungi != null;
        }
    }

    /// <summary>
    /// Returns -1 when there is no session, controller or fungi.
    /// </summary>
    public int FungiKeyNow {
        get {
            if(HasFungiNow)
                return myController.Fungi.Key;
            return -1;
        }
    }

    public bool UsePolishedUI { get; set; } = true;
    public string Protocol {get; set;} = "TCP"; 

    /// <summary>
    /// Read from the destroyed session in onClientSessionWillDestroy; Play and each new session
    /// reset it to null.
    /// </summary>
    public RecoverOptions LastRecoveryOptions { get; private set; } = null;

    #endregion
    
    #region Methods Exposed to Javascript
    /// <summary>
    /// Resets all retry counters, then sends a fresh request with a new random PlayerId. An empty
    /// QueueName or RoomId is sent as null. OnJoining fires right after sending, before any reply.
    /// </summary>
    public void Play()
    {
        retryAttempts = 0;
        retryOnDifferentQueueAttempts = 0;
        LastRecoveryOptions = null;
        {
            PlayRequest request = new PlayRequest();
            lastPlayGameParams = new PlayRequest.PlayGameParams
            {
                QueueName = string.IsNullOrEmpty(QueueName) ? null : QueueName,
                PlayerId = Util.Misc.RandomId(),
                PlayerData = JsonUtility.ToJson(PlayerData),
                RoomId = string.IsNullOrEmpty(RoomId) ? null : RoomId,
                DevelopmentBuild = DevelopmentBuild,
                Protocol = Protocol
            };
            request.Params = lastPlayGameParams;

            // YieldError handles a failed request; HandlePlayResponse handles a reply, including
            // non-OK ones.
            request.Send(YieldError, HandlePlayResponse);
        }
        
        OnJoining?.Invoke();
    }

    /// <summary>
    /// VoluntaryLeftGame is set before the session object is destroyed, so that
    /// onClientSessionWillDestroy, if it runs for this session, treats the end as a normal leave.
    /// </summary>
    public void Leave()
    {
        if(clientSession != null)
        {
            VoluntaryLeftGame = true;
            Destroy(clientSession.gameObject);
        }
    }

    public void Respawn(bool rewarded = false)
    {

        if(myController != null)
        {
            myController.RequestSpawnFungi(rewarded);
        }else
        {
            Debug.Log("Respawn but controller is null");
        }
    }

    /// <summary>
    /// The sampler is flagged before the kill request, so the stats handed out by OnKill can show
    /// the death was asked for.
    /// </summary>
    public void Kill()
    {
        if(myController != null)
        {
            if(statsSampler != null)
            {
                statsSampler.KillRequested = true;
            }
            myController.RequestKill();
        }
    }

    public System.Action<FungiController, Fungi> DidSpawnFungi;
                public System.Action<FungiStatsSampler> OnKill;

    /// <summary>
    /// Each hover and click method passes its node to the matching controller handler; with no
    /// controller the call is dropped.
    /// </summary>
    public void OnUpgradeHoverStart(Node hoveredNode)
    {
        if(myController != null)
        {
            myController.onRangeUpgradeButtonStartHover(hoveredNode);
        }
    }
    public void OnUpgradeHoverEnd(Node hoveredNode)
    {
        if(myController != null)
        {
            myController.onRangeUpgradeButtonEndHover(hoveredNode);
        }
    }
    public void OnBurstHoverStart(Node hoveredNode)
    {
        if(myController != null)
        {
            myController.onBurstButtonStartHover(hoveredNode);
        }
    }
    public void OnBurstHoverEnd(Node hoveredNode)
    {
        if(myController != null)
        {
            myController.onBurstButtonEndHover(hoveredNode);
        }
    }
    public void OnAnchorHoverStart(Node hoveredNode)
    {
        if(myController != null)
        {
            myController.onAnchorButtonStartHover(hoveredNode);
        }
    }
    public void OnAnchorHoverEnd(Node hoveredNode)
    {
        if(myController != null)
        {
            myController.onAnchorButtonEndHover(hoveredNode);
        }
    }
    public void OnUpgradeButtonClick(Node hoveredNode)
    {
        if(myController != null)
        {
            myController.OnRangeUpgradeButtonClick(hoveredNode);
        }
    }
    public void OnBurstButtonClick(Node hoveredNode)
    {
        if(myController != null)
        {
            myController.OnBurstButtonClick(hoveredNode);
        }
    }
    public void OnAnchorButtonClick(Node hoveredNode)
    {
        if(myController != null)
        {
            myController.OnAnchorButtonClick(hoveredNode);
        }
    }

    /// <summary>
    /// These callbacks are re-raised from the controller and session events wired in
    /// _onSessionStarts.
    /// </summary>
    public System.Action<Node> OnNodeHoverStart;
    public System.Action<Node> OnNodeHoverEnd;
    public System.Action<Food> OnFoodHoverStart;
    public System.Action<Food> OnFoodHoverEnd;
    public System.Action<Powerup> OnPowerupHoverStart;
    public System.Action<Powerup> OnPowerupHoverEnd;
    public System.Action<Node> OnOtherNodeHoverStart;
    public System.Action<Node> OnOtherNodeHoverEnd;
    public System.Action<InputSpawnHandle> OnSpawnStart;
    public System.Action<InputSpawnHandle> OnSpawnEnd;
    public System.Action<Node> OnCantBurst;
    public System.Action<Axon> OnCantInvertAxon;
    public System.Action<bool> OnBursted;
    public System.Action<Powerup> OnGrabbedPU;
    public System.Action<Powerup> OnEngagedPU;
    public System.Action<int> OnChangeCursor;
    public System.Action OnNodeRightMouseDown;
    public System.Action OnCheckmate;

    public System.Action<ViewportHotkeys> OnOverviewStart;
    public System.Action OnOverviewEnd;    
    /// <summary>
    /// Lock numbers go straight to the controller's ViewportHotkeys; nothing happens without a
    /// controller.
    /// </summary>
    public void RemoveViewLock(int number)
    {
        if(myController != null)
        {
            myController.ViewportHotkeys.RemoveLock(number);
        }
    }

    public void GotoViewLock(int number)
    {
        if(myController != null)
        {
            myController.ViewportHotkeys.GotoLock(number);
        }
    }

    public System.Action<ViewportHotkeys,int> OnSaveLock;
    public System.Action<ViewportHotkeys,int> OnMoveToLock;

	/// <summary>
	/// Set by OnApplicationQuit so that session teardown during quit starts no recovery and raises
	/// no error.
	/// </summary>
	bool isQuitting = false;
    public System.Action<Network.Commands.EligableForHallOfFameMessage> OnEligableHofEvent;
    public System.Action<Network.Commands.EnteredHallOfFameMessage> OnEnterHofEvent;
    public System.Action<JSLeaderboard> OnLeaderboardUpdate;

    public System.Action<FungiController, string> OnChatMessageReceived;
    public System.Action<FungiController> OnOtherLeftGame;
    public System.Action<FungiController> OnOtherEnteredGame;

    public System.Action<FungiController, Fungi> OnOtherFungiSpawned;
    public System.Action<Fungi> OnOtherFungiKilled;

    public System.Action<string, FungiLogger.LogType> OnConsoleMessage;

    /// <summary>
    /// If true, chat and console inputs will be allowed, each on their own if mods allow it
    /// </summary>
    public bool AllowChatOrConsoleInput { get; private set; }

    /// <summary>
    /// Returns false with no controller, for a blank message, or during the cooldown; returns true
    /// for a handled command or a sent chat. Cooldown trace: chats at 10s and 11s are sent, and the
    /// second sets lastChatTime = 11; a chat at 14s is refused (3 ≤ 5); one at 16.5s is sent.
    /// </summary>
    public bool Chat(string msg)
    {
        if (myController != null)
        {
            msg = msg.Trim();

            if (msg.Length == 0)
                return false;

            // Set before the command runs: a console command's reply is echoed at once.
            consoleMessageWasSent = true;
            //always do this, it's how console and access system works
            if (!HandleSendConsoleMessage(msg))
            {
                // Not a command, so console output that follows must not be echoed to the player.
                consoleMessageWasSent = false;

                // Commands skip this check and are never rate-limited; only plain chat is.
                if (Time.realtimeSinceStartup - lastChatTime > 5)
                {
                    myController.SendChatMessage(msg);
                    chatCount++;
                    if (chatCount > 1)
                    {
                        lastChatTime = Time.realtimeSinceStartup;
                        chatCount = 0;
                    }
          
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                consoleMessageWasSent = true;
            }

            return true;
        } else
        {
            return false;
        }
    }

    /// <summary>
    /// Passed to the session only while one exists.
    /// </summary>
    public void SetBlock(bool block)
    {
        if (clientSession != null)
        {
            clientSession.SetBlock(block);
        }
    }

    public ViewportHotkeys GetViewportHotkeys()
    {
        if(myController == null)
        {
            return null;
        }
        return myController.ViewportHotkeys;
    }

    public FungiLocalInputController GetMyController() => myController;

    /// <summary>
    /// SessionIsActive is false during migration even though the old session may still be set;
    /// InSession only checks for a session.
    /// </summary>
    public bool SessionIsActive => this.clientSession != null && !IsMigrating;
    public bool InSession => this.clientSession != null;

    #endregion


    #region Web and unity event calls

    /// <summary>
    /// A fresh play: not migrated, not recovered, controller key -1.
    /// </summary>
    void HandlePlayResponse(PlayGameResponse playGameResponse) {
        HandlePlayResponse(playGameResponse, false, false, -1);
    }



    /// <summary>
    /// migrateControllerKey fills both MigrateControllerKey and RecoverControllerKey; migrated and
    /// recovered tell the new session which kind of reconnect this is.
    /// </summary>
    void HandlePlayResponse(PlayGameResponse playGameResponse, bool migrated, bool recovered, int migrateControllerKey) {
        Debug.Log("Handling play response, retry: "+playGameResponse.Retry);

        // Resends the saved params. The reply goes to the one-argument overload, so it is handled
        // like a fresh play.
        void retryForSameQueue()
        {
            retryRoutine = null;

            PlayRequest request = new PlayRequest();
            request.Params = lastPlayGameParams;

            request.Send(YieldError, HandlePlayResponse);
        }

        // Only for requests without a RoomId and while fewer than 3 queues have been switched to;
        // it resets retryAttempts, asks RegionRetreiver for the next queue and resends after 2
        // seconds. An empty next queue, or no switch allowed, ends in YieldError with the reply's
        // message.
        void retryForNextQueue()
        {
            if(string.IsNullOrEmpty(lastPlayGameParams.RoomId) && retryOnDifferentQueueAttempts < 3)
            {
                FungiLogger.LogGlobalWarning("Max retries for queue reached. Trying next queue. Play response: " 
                    + playGameResponse.Status + " - " + playGameResponse.Message);

                retryAttempts = 0;
                retryOnDifferentQueueAttempts++;
                

                RegionRetreiver.GetNextBestRegion(lastPlayGameParams.QueueName, (nextQueueName)=>{
                    if(string.IsNullOrEmpty(nextQueueName))
                    {
                        FungiLogger.LogGlobalWarning("No next queue available. Aborting");
                        YieldError(playGameResponse.Message);
                        return;
                    }
                    lastPlayGameParams.QueueName = nextQueueName;

                    Debug.Log("Trying on different queue: " + nextQueueName);

                    if (retryRoutine != null)
                    {
                        StopCoroutine(retryRoutine);
                        retryRoutine = null;
                    }
                    retryRoutine = StartCoroutine(waitAndCall(2f, retryForSameQueue));
                });
                return;
            }
            
            FungiLogger.LogGlobalWarning("Max retries reached. Play response: " + playGameResponse.Status + " - " + playGameResponse.Message);
            YieldError(playGameResponse.Message);      
        }
        
        // A non-OK reply marked Retry is retried on the same queue up to 3 times: retryAttempts
        // goes 0→1 with a 4s wait, then 1→2 and 2→3 with 2s waits; the next Retry reply finds
        // retryAttempts == 3 and switches queue. A non-OK reply without Retry switches queue at
        // once.
        if (playGameResponse.Status != "OK") {
            if(playGameResponse.Retry)
            {
                if(retryAttempts < 3)
                {
                    if (retryRoutine != null)
                    {
                        StopCoroutine(retryRoutine);
                        retryRoutine = null;
                    }
                    retryAttempts++;
                    //wait 4s first, then 2s
                    retryRoutine = StartCoroutine(waitAndCall( retryAttempts == 1 ? 4f : 2f, retryForSameQueue));
                } else
                {
                    //retry on different queue
                    retryForNextQueue();
                }
            }else
            {
                retryForNextQueue();
            }
            
        }else
        {        
            // An OK reply without network options cannot be connected to and is reported as an
            // error.
            if(playGameResponse.NetworkOptions == null)
            {
                YieldError("Connection error!");
            }else
            {

                GameSessionWrapperArguments arguments 
                    = new GameSessionWrapperArguments{
                    ip = playGameResponse.PlayerSession.IpAddress,
                    port = playGameResponse.PlayerSession.Port,
                    PlayerSessionId = playGameResponse.PlayerSession.PlayerSessionId,

                    NetworkOptions = playGameResponse.NetworkOptions,
                    AccessKey = PlayerData.AccessKey,

                    initialPreferredPlayerName = PlayerData.PlayerName,

                    Migrated = migrated,
                    MigrateControllerKey = migrateControllerKey,

                    Recover = recovered,
                    RecoverControllerKey = migrateControllerKey,

                    UsePolishedUI = UsePolishedUI,

                    UseTouchInput = UseTouchInput,
                };

                GameOptions.DefaultOrLastProtocol = Protocol;
                // Kept for RecoverConnecter, which waits this long after a recent focus loss.
                lastDisconnectTimeoutOption = playGameResponse.NetworkOptions != null ? playGameResponse.NetworkOptions.DisconnectTimeout : NetworkOptions.DefaultDisconnectTimeout;
                Debug.Log("STARTING CLIENT");
                StartClient(arguments);
            }
        }
        

    }

    /// <summary>
    /// WaitForSeconds follows scaled game time, unlike the realtime waits in the migrate and
    /// recover loops.
    /// </summary>
    IEnumerator waitAndCall(float delay, System.Action callback)
    {
        yield return new WaitForSeconds(delay);
        callback();
    }


	/// <summary>
	/// On success the session goes to _onSessionStarts; on failure the result's error string goes
	/// to YieldError.
	/// </summary>
	void StartClient(GameSessionWrapperArguments arguments) { 
		NetworkClientSession.CreateAndConnect(arguments, (result =>
           {
               if (result.HasError) {
                   YieldError(result.ErrorString);
               }  else {
                   Debug.Log("Client has started");
                   _onSessionStarts(result.ClientSession);
               }
           }));
	}


    /// <summary>
    /// Waits a random 1–10 real seconds, then asks for a seat on the migrated server. An OK reply
    /// drops the old session and reconnects; a Retry reply tries again while the summed waits stay
    /// under 30s. Example: waits of 8, 9, 7 and 8 seconds add up to 32, so the fourth Retry reply
    /// ends in an error. Only the waits are counted, not the request time.
    /// </summary>
    IEnumerator MigrateConnecter(ClientMigrateInfo migrateInfo, float totalTime = 0)
    {
        //random time so that servers don't get flooded with requests
        float delay = UnityEngine.Random.Range(1f, 10f);
        yield return new WaitForSecondsRealtime(delay);


        {
            totalTime += delay;
            PlayRequest request = new PlayRequest();

            request.Params = new PlayRequest.PlayGameParams
            {
                
                MigrateId = migrateInfo.MigrateId,
                QueueName = migrateInfo.QueueName,
                PlayerId = Util.Misc.RandomId(),
                PlayerData = JsonUtility.ToJson(PlayerData),
                DevelopmentBuild = DevelopmentBuild,
                Protocol = Protocol
            };


            FungiLogger.LogGlobal("Trying to connect with migrated server: queueName: " + migrateInfo.QueueName + " id: " + migrateInfo.MigrateId);
            request.Send(YieldError, (response) =>
            {
                // A reply to an attempt that was already abandoned is ignored.
                if (!IsMigrating)
                {
                    Debug.LogWarning("BREAKING OUT OF RESPONSE BECAUSE ISMIGRATING = FALSE ?? (response success was: " + response + ")");
                    return;
                }
                if (response.Status == "OK")
                {                   
					FungiLogger.LogGlobal("Removing old session");
                    if (clientSession != null && clientSession.gameObject != null)
                    {
                        Destroy(clientSession.gameObject);
                        clientSession = null;
                    }
                    migrator = null;
					FungiLogger.LogGlobal("Reconnecting: " + response.PlayerSession.Port);
                    // Waits one frame so that Unity has carried out the Destroy of the old session
                    // object before the new client starts.
                    StartCoroutine(CallAfterFrame(() => {
                        HandlePlayResponse(response, true, false, migrateInfo.ControllerKey);
                    }));
                }else if (response.Retry) {
                    if(totalTime < 30f)
                    {
                        FungiLogger.LogGlobal("Trying again to connect with migrated server");

                        //try again 
                        migrator = StartCoroutine(MigrateConnecter(migrateInfo, totalTime));
					}else
                    {
                        migrator = null;
                        IsMigrating = false;
                        YieldError(response.Message);
                    }
                }else
                {
                    migrator = null;
                    IsMigrating = false;
                    YieldError(response.Message);
                }

            });
        }
    }
    /// <summary>
    /// Records when focus was lost; gaining focus does not change it.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if(!focus)
        {
            applicationLostFocusTime = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// Waits 0.5–3 real seconds, plus the disconnect timeout if focus was lost within that timeout.
    /// Example: timeout 5000 and focus lost 2s ago gives a wait of, say, 1.2 + 5 = 6.2s. Retry
    /// replies try again while the summed waits stay under 12s. Because applicationLostFocusTime
    /// starts at 0, the extra wait also applies during the first timeout seconds after startup.
    /// </summary>
    IEnumerator RecoverConnecter(RecoverOptions recoverOptions, float totalTime = 0)
    {
        //mixing wait time
        float delay = UnityEngine.Random.Range( 0.5f , 3f );

        //if lost focus gotta wait extra
        if(Time.realtimeSinceStartup - applicationLostFocusTime < (lastDisconnectTimeoutOption / 1000f))
        {
            delay += (lastDisconnectTimeoutOption / 1000f);
        }

        yield return new WaitForSecondsRealtime(delay);
        totalTime += delay;

        {
            PlayRequest request = new PlayRequest();

            request.Params = new PlayRequest.PlayGameParams
            {
                QueueName = recoverOptions.QueueName,
                RoomId = recoverOptions.RoomId,
                Protocol = recoverOptions.Protocol,
                DevelopmentBuild = DevelopmentBuild,
                PlayerId = Util.Misc.RandomId(),
                PlayerData = JsonUtility.ToJson(PlayerData)
            };

            FungiLogger.LogGlobal("Trying to recover: " + recoverOptions.QueueName + " recoverControllerKey: " + recoverOptions.ControllerKey);
            request.Send(YieldError, (response) =>
            {
                if (!IsMigrating)
                {
                    Debug.LogWarning("BREAKING OUT OF RESPONSE BECAUSE (recover) ISMIGRATING = FALSE ?? (response success was: " + response + ")");
                    return;
                }
                if (response.Status == "OK")
                {                   
					FungiLogger.LogGlobal("Removing old session");
                    if (clientSession != null && clientSession.gameObject != null)
                    {
                        Destroy(clientSession.gameObject);
                        clientSession = null;
                    }
                    migrator = null;
					FungiLogger.LogGlobal("Reconnecting: " + response.PlayerSession.Port);
                    
                    StartCoroutine(CallAfterFrame(() => {
                        // Reconnects as a recovery, reusing the controller key saved from the lost
                        // session.
                        HandlePlayResponse(response, false, true, recoverOptions.ControllerKey);
                    }));
                }else if (response.Retry) {
                    if(totalTime < 12f)
                    {
                        FungiLogger.LogGlobal("Trying again to recover session");

                        //try again 
                        migrator = StartCoroutine(RecoverConnecter(recoverOptions, totalTime));
					}else
                    {
                        migrator = null;
                        IsMigrating = false;
                        YieldError("The connection was lost :(");
                    }
                }else
                {
                    migrator = null;
                    IsMigrating = false;
                    YieldError("The connection was lost :(");
                }

            });
        }
    }

    /// <summary>
    /// Runs the callback on the next frame.
    /// </summary>
    IEnumerator CallAfterFrame(System.Action callback)
    {
        yield return null;
        callback();
    }

    public bool HasError { get; private set; } = false;
    public string LastErrorMessage { get; private set; }

    /// <summary>
    /// Discards the stats sampler, drops the session and controller references, ends any migration
    /// and records the error before raising OnError. The session GameObject is not destroyed here.
    /// It is used both as the request error callback and for failures found in code.
    /// </summary>
    void YieldError(string errorMessage)
    {
        if(statsSampler != null)
        {
            Debug.Log("YieldError: statsSampler destroyed");
            Destroy(statsSampler.gameObject);
            statsSampler = null;
        }
        clientSession = null;
        myController = null;
        IsMigrating = false;
        
        HasError = true;
        LastErrorMessage = errorMessage;
        
        Debug.LogWarning("Client Container error: " + errorMessage);
        OnError?.Invoke(errorMessage);
    }

    /// <summary>
    /// Checked at end of frame through ConditionalCall, so leave and kill callbacks are not raised
    /// while an error, a migration, or a missing session or controller is in effect.
    /// </summary>
    bool ShouldSendLifecycleEndEvents()
    {
        return !HasError && !IsMigrating && clientSession != null && myController != null;
    }

    /// <summary>
    /// Resets error, leave and recovery state, stores the session and its local controller, and
    /// wires their events. OnSessionStarts fires only for a fresh join; after a migrate or recover
    /// OnEndMigrateSuccess fires instead. IsMigrating is cleared only at the very end, after that
    /// choice.
    /// </summary>
    void _onSessionStarts(NetworkClientSession session) {            
		//reset migrate var        
        LastRecoveryOptions = null;
        HasError = false;
        VoluntaryLeftGame = false;


        // Chat input is allowed when the session's mods enable chat or DebugMode is on.
        AllowChatOrConsoleInput = session.Mods.Chat || DebugMode;
        GameOptions.CountTimeJoined();
        
        clientSession = session;
        myController = session.Controllers[session.MyControllerKey] as RemoteClientPlayerController;
                
		session.WillDestroy += onClientSessionWillDestroy;
        session.OnWillMigrate += onClientSessionWillMigrate;

        session.OnChatMessageReceivedEvent += (c, msg)=>{
            OnChatMessageReceived?.Invoke(c, msg);
        };

        // Only controllers other than the local one count as others joining.
        session.OnNewControllerListeners += (c) => {
            if(c != myController)
            {
                OnOtherEnteredGame?.Invoke(c);
            }
        };



        session.OnEligableHofEvent += (msg) =>{
            OnEligableHofEvent?.Invoke(msg);
        };
        session.OnEnterHofEvent += (msg) =>{
            OnEnterHofEvent?.Invoke(msg);
        };


        // The condition is checked at end of frame, and OnOtherLeftGame then waits one more
        // second.
        session.ControllerWillBeRemovedListeners += (c) => {
            ConditionalCall(ShouldSendLifecycleEndEvents, ()=>{
                if(c != myController)
                {
                    StartCoroutine(waitAndCall(1f, () => {
                        OnOtherLeftGame?.Invoke(c);
                    }));
                }
            });
        };

        //kill
		session.UnitManager.OnFungiWillDestroy += (f) => {
                // Only deaths of other players' fungi are reported here; the local fungi's death
                // goes through myFungiWillDestroy.
                ConditionalCall(ShouldSendLifecycleEndEvents, ()=>{
                    if(myController != null && f != myController.Fungi)
                    {
                        OnOtherFungiKilled?.Invoke(f);
                    }
                });
        };


        // The audio hook is attached only when sound is enabled in GameOptions.
        if (GameOptions.Sound)
        {
            audioHook = Audio.AudioHook.Attach(myController, session);
        }
        myController.DidSpawnFungi += (c, fungi)=> {
            onMyFungiSpawn(c, fungi);
        };

        // A fungi that already exists when the session starts is handled here directly instead of
        // waiting for DidSpawnFungi.
        if(myController.Fungi != null)
        {
            onMyFungiSpawn(myController, myController.Fungi);
        }

        myController.OnSpawnStart += (s)=>OnSpawnStart?.Invoke(s);
        myController.OnSpawnEnd += (s)=>OnSpawnEnd?.Invoke(s);

        myController.OnOwnedNodeHoverStart_e += (node)=>OnNodeHoverStart?.Invoke(node);
        myController.OnOwnedNodeHoverEnd_e += (node)=>OnNodeHoverEnd?.Invoke(node);

        myController.OnPowerupHoverStart_e += (powerup)=>OnPowerupHoverStart?.Invoke(powerup);
        myController.OnPowerupHoverEnd_e += (powerup)=>OnPowerupHoverEnd?.Invoke(powerup);

        myController.OnOtherNodeHoverStart_e += (node)=>OnOtherNodeHoverStart?.Invoke(node);
        myController.OnOtherNodeHoverEnd_e += (node)=>OnOtherNodeHoverEnd?.Invoke(node);

        myController.OnFoodHoverStart_e += (food)=>OnFoodHoverStart?.Invoke(food);
        myController.OnFoodHoverEnd_e += (food)=>OnFoodHoverEnd?.Invoke(food);

        myController.OnWebCursorChange += (cursor)=>OnChangeCursor?.Invoke(cursor);

        myController.OnCheckmate += ()=>OnCheckmate?.Invoke();
        myController.OnOverviewStart += ()=>OnOverviewStart?.Invoke(myController.ViewportHotkeys);
        myController.OnOverviewEnd += ()=>OnOverviewEnd?.Invoke();

        myController.OnSaveLock += (number)=>OnSaveLock?.Invoke(myController.ViewportHotkeys, number);
        myController.OnMoveToLock += (number)=>OnMoveToLock?.Invoke(myController.ViewportHotkeys, number);

        myController.OnCantBurst += (node)=>OnCantBurst?.Invoke(node);
        myController.OnCantInvertAxon += (axon)=>OnCantInvertAxon?.Invoke(axon);
        myController.OnBursted += (viaButton)=>OnBursted?.Invoke(viaButton);

        myController.OnNodeRightMouseDown_e += ()=>OnNodeRightMouseDown?.Invoke();

        // Each color change is sent as style data holding the new RGB values and the current
        // player name.
        myController.OnColorChange += (color)=>{
            OnPlayerStyleDataChanged?.Invoke(new JSChangeStyleData{
                ColorRed = color.r,
                ColorGreen = color.g,
                ColorBlue = color.b,
                PlayerName = myController.PlayerName
            });
        };

        


        myController.OnPowerupGrab += (powerup)=>OnGrabbedPU?.Invoke(powerup);
        myController.OnPowerupEngaged += _onEngagedPU;

        // Powerup tips are tracked per session.
        puTips.Clear();



        session.ControllerDidSpawnFungiListeners += (c, fungi)=>{
            if(c != myController){
                OnOtherFungiSpawned?.Invoke(c, fungi);
            }
        };


        if(!IsMigrating)
        {
            //start webgl interface

            OnSessionStarts?.Invoke(session);
        }
        else {
            OnEndMigrateSuccess?.Invoke();
        }
        IsMigrating = false;

    }


    /// <summary>
    /// Removing the handler before adding it keeps exactly one WillDestroy subscription per fungi.
    /// After an error nothing else runs. A fungi with more than one node, or one spawned during
    /// migration, keeps the current sampler through Migrate; otherwise any old sampler is destroyed
    /// and a new one is created.
    /// </summary>
    void onMyFungiSpawn(FungiController c, Fungi fungi)
    {
        fungi.WillDestroy -= myFungiWillDestroy;
        fungi.WillDestroy += myFungiWillDestroy;
        
        if(HasError)
        {
            Debug.LogWarning("Aborting onMyFungiSpawn due to error");
            return;
        }
        if (fungi.Nodes.Count > 1 || IsMigrating) {
            Debug.Log("onMyFungiSpawn with > 1 nodes, trying migrate statsSampler");
            if(statsSampler != null){
                Debug.Log("Migrating statssampler");
                statsSampler.Migrate(fungi);
            }else{
                Debug.Log("StatsSampler is nullll");
            }
        } else {
            if(statsSampler != null)
            {
                Destroy(statsSampler.gameObject);
            }
            Debug.Log("onMyFungiSpawn with <= 1 nodes, replacing stats sampler");
            statsSampler = FungiStatsSampler.Create(fungi);
        }

        DidSpawnFungi?.Invoke(c, fungi);
    }

    /// <summary>
    /// At end of frame, and only when lifecycle events are allowed, OnKill gets the current sampler
    /// (possibly null) and the sampler is then destroyed.
    /// </summary>
    void myFungiWillDestroy(Fungi f)
    {
        ConditionalCall(ShouldSendLifecycleEndEvents, ()=>{
            OnKill?.Invoke(statsSampler);

            if(statsSampler != null){
                Destroy(statsSampler.gameObject);
                Debug.Log("myFungiWillDestroy: statsStempler destroyed");
                statsSampler = null;
            }else{
                Debug.Log("StatsSampler already null on myFungiWillDestroy");
            }
        });
    }
	
	void OnApplicationQuit(){
		isQuitting = true;
	}
    /// <summary>
    /// Chooses between: a voluntary leave (end normally), a non-voluntary loss with recovery
    /// options whose HadActiveFungi is true (recover), another non-voluntary loss (error with
    /// NetworkClientSession.LastDisconnectReason), or a migration in progress (do nothing, since
    /// the migrate coroutine takes over).
    /// </summary>
    void onClientSessionWillDestroy(Session session) {
        if(isQuitting)
        {
            Debug.Log("Doing nothing with client destroy because application is quitting");
            return;
        }

        Debug.Log("GameSessionWrapper: CLIENT SESSION WILL DESTROY");

        // Recovery options are read from the session being destroyed, since the migrate and recover
        // paths clear clientSession first. They are also read when the leave was voluntary.
        LastRecoveryOptions = ((NetworkClientSession)session).GetRecoverOptions(Protocol);

        clientSession = null;
        myController = null;

        if(VoluntaryLeftGame)
        {
            Debug.Log("onClientSessionWillDestroy voluntary = true");
            if(statsSampler != null){
                Debug.Log("onClientSessionWillDestroy: statssampler destroyed");
                Destroy(statsSampler.gameObject);
                statsSampler = null;
            }
            OnSessionEnds?.Invoke();            
        }else if (!IsMigrating) {
            if(LastRecoveryOptions != null && LastRecoveryOptions.HadActiveFungi)
            {
                Debug.Log("Recovery options key: " + LastRecoveryOptions.ControllerKey);
                onClientRecover(LastRecoveryOptions);
            }else{
			    Debug.Log("onClientSessionWillDestroy voluntary = false");
                YieldError(NetworkClientSession.LastDisconnectReason);
            }
        }else{
			Debug.Log("onClientSessionWillDestroy in migration");
		}
    }

    /// <summary>
    /// IsMigrating is set first so the coming destroy of this session takes the migration branch;
    /// any earlier migrator is stopped so that only one runs.
    /// </summary>
    void onClientSessionWillMigrate(ClientMigrateInfo migrateInfo) {
        IsMigrating = true;
        if (migrator != null) {
            FungiLogger.LogGlobalWarning("Migrator already active");
            StopCoroutine(migrator);
            migrator = null;
        }

        OnBeginMigrate?.Invoke(migrateInfo);
        migrator = StartCoroutine(MigrateConnecter(migrateInfo));
    }

    void onClientRecover(RecoverOptions recoverOptions) {
        IsMigrating = true;
        if (migrator != null) {
            FungiLogger.LogGlobalWarning("Migrator already active");
            StopCoroutine(migrator);
            migrator = null;
        }

        // A null argument tells OnBeginMigrate listeners this is a recovery, not a server
        // migration.
        OnBeginMigrate?.Invoke(null);
        migrator = StartCoroutine(RecoverConnecter(recoverOptions));
    }

    /// <summary>
    /// Global log lines reach the player only in DebugMode and only while a session exists.
    /// </summary>
    void _onGlobalLog(string msg, FungiLogger.LogType logType)
    {
        if(clientSession != null)
        {
            if(DebugMode)
            {
                OnConsoleMessage?.Invoke(msg, logType);
            }
        }
    }

    /// <summary>
    /// Outside DebugMode only the first console message after a typed command is forwarded, because
    /// the flag is cleared after every message.
    /// </summary>
    void _onConsoleMessage(string msg)
    {
        if(clientSession != null)
        {
            if(DebugMode || consoleMessageWasSent)
            {
                OnConsoleMessage?.Invoke(msg, FungiLogger.LogType.Normal);
            }
        }
        consoleMessageWasSent = false;
    }

    public bool HasEngagedPowerupType(Powerups.PowerupTypes type)
    {
        return puTips.Contains((int)type);
    }

    /// <summary>
    /// Once Long, Cut, AutoLeech and Haste have all been engaged in one session,
    /// GameOptions.AllPowerupTipsReceived is set.
    /// </summary>
    void _onEngagedPU(Powerup powerup)
    {
        if(!puTips.Contains((int)powerup.PowerupType))
        {
            puTips.Add((int)powerup.PowerupType);
        }

        if( puTips.Contains((int)Powerups.PowerupTypes.Long)
            && puTips.Contains((int)Powerups.PowerupTypes.Cut)
            && puTips.Contains((int)Powerups.PowerupTypes.AutoLeech)
            && puTips.Contains((int)Powerups.PowerupTypes.Haste)
        )
        {
            GameOptions.AllPowerupTipsReceived = true;
        }
        OnEngagedPU?.Invoke(powerup);

    }


    /// <summary>
    /// Defers the call to the end of the frame and checks the condition then, so the state at that
    /// moment decides, not the state when the event fired.
    /// </summary>
    void ConditionalCall(System.Func<bool> condition, System.Action call)
    {
        if(!isDestroyed){
            StartCoroutine(_conditionalCall(condition, call));
        }
    }

    IEnumerator _conditionalCall(System.Func<bool> condition, System.Action call)
    {
        yield return new WaitForEndOfFrame();
        if(condition() && !isDestroyed)
        {
            call();
        }
    }


    /// <summary>
    /// "/help" runs console command "help"; "s/x" sends access command "x". The Mathf.Min guard
    /// keeps Substring in range for short input: "s" gives "s" for both prefixes and returns false.
    /// Chat has already trimmed the message and rejected it if empty.
    /// </summary>
    bool HandleSendConsoleMessage(string msg)
    {
        //is console command
        if(msg.Substring(0, Mathf.Min(msg.Length, 1)) == "/")
        {
            clientSession.Console.Command(msg.Substring(1, msg.Length - 1), true);
            return true;
        }else
        if(msg.Substring(0, Mathf.Min(msg.Length, 2)) == "s/")
        {
            clientSession.SendAccessCommand(msg.Substring(2, msg.Length - 2));
            return true;
        }
        
        return false;
    }
    #endregion
}
