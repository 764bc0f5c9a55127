/*
 * MonoBehaviour at the root of a game session. Create puts it on a new GameObject and runs
 * Initialize, which builds Mods, UnitManager, terrain, Distributor and Console in that order.
 * FixedUpdate then counts ticks and periodically marks the most energetic fungi as star.
 * Controllers sit in a dictionary by key and are announced through listener delegates when added,
 * removed or spawning fungi. Virtual factories let subclasses replace distributor, mods and
 * terrain.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

public class Session : MonoBehaviour
{
    public static Session Create(ModPreset modPreset)
    {
        Session session = null;

        GameObject sessionGO = new GameObject("Session");
        session = sessionGO.AddComponent<Session>();
        

        if (session == null)
            return null;

        // On failure Initialize has already destroyed the GameObject, so Create returns null
        // rather than a half-built session.
        return session.Initialize(modPreset) ? session : null;
    }

    public UnitManager UnitManager { get; protected set; }
    public Distributor Distributor { get; protected set; }
    public FungiTerrain Terrain { get; protected set; }
    
    /// <summary>
    /// This is used only by the client.
    /// </summary>
    public virtual BlobManager BlobPool
    {
        get
        {
            // Returns the pool of the first local controller met while enumerating the dictionary;
            // a local controller that is not a FungiLocalInputController yields null.
            foreach(FungiController controller in controllers.Values)
            {
                if (controller.IsLocal)
                    return (controller as FungiLocalInputController)?.BlobPool;
            }

            return null;
        }
    }

    public void ReplaceMods(Network.Commands.ModOptionsMsg opts)
    {
        // The new Mods are pushed to every unit already in UnitManager.AllUnits, so existing units
        // switch options too.
        Mods = CreateMods(opts);
        foreach (BaseUnit unit in UnitManager.AllUnits.Values)
            unit.SetMods(Mods);
    }

    public Console Console { get; protected set; }
    public Mods Mods { get; protected set; }

    public virtual bool WebUI { get { return false; } }
    public virtual bool UseTouchInput { get { return false; } }

    private bool _blocked;
    public bool Blocked
    {
        get { return _blocked; }
        // OnBlock fires only on an actual change and runs before _blocked is stored, so a handler
        // reading Blocked still sees the old value.
        set { if (value != _blocked) OnBlock?.Invoke(value); _blocked = value; }
    }

    public virtual void SetBlock(bool blocked)
    {
        Blocked = blocked;
    }

    public System.Action<bool> OnBlock;

    public System.Action<Session> WillDestroy;
    public System.Action<FungiController> OnNewControllerListeners;
    public System.Action<FungiController> ControllerWillBeRemovedListeners;
    public System.Action<FungiController> ControllerDidRemoveListeners;
    public System.Action<FungiController, Fungi> ControllerDidSpawnFungiListeners;


    public Dictionary<int, FungiController> Controllers { get { return controllers; } }
    protected Dictionary<int, FungiController> controllers = new Dictionary<int, FungiController>();

    public virtual int Ticks { get; protected set; }
    public bool IsInitialized { get; protected set; }

    protected bool isDestroyed;

    protected virtual void OnDestroy()
    {
        isDestroyed = true;
        WillDestroy?.Invoke(this);
    }

    protected virtual Distributor CreateDistributor(Distributor.DistributorOptions options)
    {
        return Distributor.Create(this, options);
    }
    public virtual Mods CreateMods(Network.Commands.ModOptionsMsg options)
    {
        return new Mods(options);
    }

    protected virtual FungiTerrain CreateTerrain(Network.Commands.TerrainOptionsMsg options)
    {
        return FungiTerrain.Create(options, this, true, false);
    }

    protected virtual bool Initialize(ModPreset mods)
    {
        if (IsInitialized)
        {
            Debug.LogError("Session has already initialized");
            return false;
        }
        // Set before the build steps and cleared only if terrain creation fails, so a repeat call
        // is refused once initialization has started or succeeded.
        IsInitialized = true;

        TempFog.Instance.Visible = true;
        Mods = CreateMods(mods.ModOptions);
        // The fixed step comes from the mod options, so FixedUpdate and its tick counter advance
        // once per UpdateTime.
        Time.fixedDeltaTime = Mods.UpdateTime;

        UnitManager = UnitManager.Create(this, mods.Terrain.MaxRadius);

        Terrain = CreateTerrain(mods.Terrain);
        
        if (Terrain == null)
        {
            Debug.LogError("Failed to generate terrain, generator algoritm might be unsupported!");
            IsInitialized = false;
            Destroy(gameObject);
            return false;
        }
        
        Distributor = CreateDistributor(mods.DistOptions);

        Console = new Console(this);

        Distributor.StartListeningToSpawns();

        return true;
    }

    protected virtual void FixedUpdate()
    {
        if (!IsInitialized)
            return;

        Ticks++;

        if (Ticks % GameConstants.StarCheckTicks == 0)
            StarCheck();
    }

    protected virtual void StarCheck()
    {
        int starEnergy = 0;
        Fungi starFungi = null;

        // Keeps the fungi with the highest calculated energy; ties go to the first enumerated, and
        // when none exceeds 0 there is no star. IsStar changes only when the star does, clearing
        // the old one before setting the new.
        foreach (Fungi fungi in UnitManager.AllFungi.Values)
        {
            int e = fungi.GetCalculatedEnergy();
            if (e > starEnergy)
            {
                starEnergy = e;
                starFungi = fungi;
            }
        }

        if (starFungi != currentStarFungi)
        {
            if (currentStarFungi != null)
                currentStarFungi.IsStar = false;

            if (starFungi != null)
                starFungi.IsStar = true;

            currentStarFungi = starFungi;
        }
    }

    Fungi currentStarFungi;

    protected int _controllerKeyCounter;
    /// <summary>
    /// Each read returns the counter and advances it, so merely reading this property consumes a
    /// key.
    /// </summary>
    public int NewControllerKey { get { return _controllerKeyCounter++; } }

    public void SetSafeNewKey()
    {
        // Moves the counter past the largest key in use without ever lowering it: with keys 0, 3
        // and 7 and a counter of 2, it becomes 8.
        foreach (int key in controllers.Keys)
            _controllerKeyCounter = Mathf.Max(_controllerKeyCounter, key + 1);
    }

    public virtual void AddController(FungiController controller)
    {
        // A duplicate key is logged and the controller is neither added nor subscribed.
        if (controllers.ContainsKey(controller.Key))
        {
            Debug.LogError("Controller with key: " + controller.Key + " is already present in session controllers!");
            return;
        }

        controller.DidSpawnFungi += OnControllerDidSpawnFungi;
        controllers.Add(controller.Key, controller);
        OnNewControllerListeners?.Invoke(controller);
    }

    public virtual void RemoveController(FungiController controller)
    {
        // Will-remove listeners run while the controller is still in the dictionary; did-remove
        // listeners run after Destroy is requested, which Unity carries out after the current
        // update loop, so the object still exists for them.
        controller.DidSpawnFungi -= OnControllerDidSpawnFungi;
        ControllerWillBeRemovedListeners?.Invoke(controller);
        if (controllers.ContainsKey(controller.Key))
            controllers.Remove(controller.Key);
        Destroy(controller.gameObject);
        ControllerDidRemoveListeners?.Invoke(controller);
    }

    public virtual void ClearControllers()
    {
        // Values are copied to a list first because RemoveController removes from the dictionary,
        // which would break a live enumeration of it.
        List<FungiController> cons = new List<FungiController>();
        foreach (FungiController fungiController in controllers.Values)
        {
            cons.Add(fungiController);
        }
        foreach (FungiController controller in cons)
        {
            RemoveController(controller);
        }
    }

    protected void OnControllerDidSpawnFungi(FungiController controller, Fungi fungi)
    {
        ControllerDidSpawnFungiListeners?.Invoke(controller, fungi);
    }

    public virtual string GetPerformanceString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendLine("Session performance");
        builder.AppendLine("-------------------");
        // Instantaneous rate from the last frame time: a deltaTime of 0.02 s reads as 50.
        builder.AppendLine("Current Fps: " + (1f / Time.deltaTime));

        return builder.ToString();
    }

}
