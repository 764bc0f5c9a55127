/*
 * Stores player and quality settings, mostly in PlayerPrefs under string keys. Setters write the
 * key, call Save, then push the new value to the matching live object when one exists.
 * AdjustQuality applies a whole HQ or LQ preset through these setters, so one call saves several
 * keys and triggers their side effects. Some getters ignore their stored key and return a fixed
 * value or one derived from BatterySave. Two flags live only in static fields.
 */
using UnityEngine;

public class GameOptions
{
    public enum QualityPreset { HQ, LQ, Custom };

    public const int MaxBurstTips = 5;

    public const int MaxDetachTips = 3;

    /// <summary>
    /// Kept only in memory, so it starts false on every launch.
    /// </summary>
    private static bool _developmentBuild;

    /// <summary>
    /// Also memory-only; it starts true on every launch until UseBlobSurface or AdjustQuality
    /// changes it.
    /// </summary>
    private static bool _useBlobSurface = true;

    /// <summary>
    /// enabled / disable global chat display in gamesession
    /// </summary>
    public static bool MobileChat
    {
        // Stored as an int; a missing key reads as 1, so chat is on by default.
        get => PlayerPrefs.GetInt("MobileChat", 1) > 0;

        set {

            PlayerPrefs.SetInt("MobileChat", value ? 1 : 0);

            PlayerPrefs.Save();

            // Turning chat off hides the button at once; turning it on shows it only while the
            // in-session menu is closed.
            if (!value)
            {
                Mobile.MobileChatButton.SetActive(false);
                return;
            }

            if(!Mobile.InSessionMenu.IsOpen)
                Mobile.MobileChatButton.SetActive(true);
        }
    }

    /// <summary>
    /// used for all time ranking leaderboard, and quickqueue
    /// </summary>
    public static string DefaultOrLastProtocol
    {
        // Returns "MULTI" until a protocol has been stored.
        get => PlayerPrefs.GetString("LastProtocol", "MULTI");

        set
        {
            PlayerPrefs.SetString("LastProtocol", value);

            PlayerPrefs.Save();
        }   
    }

    public static bool DEVELOPMENT_BUILD 
    {
        get => _developmentBuild;
        
        set
        { 
            _developmentBuild = value; 
        }
    }

    /// <summary>
    /// Goes through the setters, so each value is saved and its side effects run, including the
    /// spawn range re-init and the fog material refresh. MapUpsampling becomes 2 here, while its
    /// never-set default reads 4.
    /// </summary>
    public static void SetAllDefault()
    {
        SpawnRangeDownSampling = 1;
        SpawnRangeCutPrecision = 1;
        FogDownSampling = 8;
        MapUpsampling = 2;
    }

    public static bool BuildMap
    {
        get
        {
            // True only in player builds, never inside the Unity editor.
            return (!Application.isEditor);
        }
    }

    // should only be called by the first time estimator
    public static void AdjustQuality(bool hq)
    {
        // high quality (hq)
        // should maybe be initialized by dpi
        if (hq)
        {
            SpawnRangeCutPrecision = 32; // total segment precision = 16*2
            SpawnRangeDownSampling = 1;
            FogDownSampling = 8;
            Glass = true;
            CurrentQuality = GameOptions.QualityPreset.HQ;
            // HQ turns the blob surface off, since UseBlobSurfaceOnHQ is fixed false, while LQ
            // turns it on.
            BlobSurfaceDownSampling = HQBlobSurfaceDownsampling;
            UseBlobSurface = UseBlobSurfaceOnHQ;
            TerrainDownSampling = 1;
        }
        else
        {
            FogDownSampling = 16;
            SpawnRangeCutPrecision = 12;
            SpawnRangeDownSampling = 2;
            Glass = false;
            CurrentQuality = GameOptions.QualityPreset.LQ;
            BlobSurfaceDownSampling = LQBlobSurfaceDownsampling;
            UseBlobSurface = true;
            // The longer screen side picks the value: 2560×1440 gives 4, while 1920×1080 gives 2
            // because 1920 is not greater than 1920.
            TerrainDownSampling = Mathf.Max(Screen.width, Screen.height) > 1920 ? 4 : 2;
        }
    }

    public static QualityPreset CurrentQuality
    {
        // The enum is stored as its int, and an unset key reads as HQ; no method in this class
        // stores Custom.
        get => (QualityPreset)PlayerPrefs.GetInt("QualityPreset", (int)QualityPreset.HQ);
        
        set
        {
            PlayerPrefs.SetInt("QualityPreset", (int)value);

            PlayerPrefs.Save();
        }
    }

    public static bool BatterySave
    {
        get => PlayerPrefs.GetInt("BatterySave", 0) == 1;
        
        set
        {
            // The TargetFrameRate and VSyncCount getters derive their values from this flag, so it
            // also decides what GameOptionsInitializer applies at startup.
            Application.targetFrameRate = value ? 30 : 60;

            QualitySettings.vSyncCount = value ? 2 : 1;

            PlayerPrefs.SetInt("BatterySave", value ? 1 : 0);

            PlayerPrefs.Save();
        }
    }

    public static int MapUpsampling
    {
        get => PlayerPrefs.GetInt("MapUpsampling", 4);
        
        set
        {
            // Clamped to 1..8, so 12 is stored as 8 and 0 as 1.
            PlayerPrefs.SetInt("MapUpsampling", Mathf.Clamp(value, 1, 8));

            PlayerPrefs.Save();
        }
    }

    public static int TargetFrameRate
    {
        get
        {
            // Ignores the "TargetFrameRate" key the setter writes; after a restart the value comes
            // only from BatterySave, 30 or 60.
            return BatterySave ? 30 : 60;
        }
        
        set
        {
            // -1 passes through unchanged; 500 becomes 200.
            int v = Mathf.Clamp(value, -1, 200);

            PlayerPrefs.SetInt("TargetFrameRate", v);

            PlayerPrefs.Save();

            Application.targetFrameRate = v;
        }
    }

    public static bool Sound
    {
        get => PlayerPrefs.GetInt("Sound", 1) > 0;
        
        set
        {
            PlayerPrefs.SetInt("Sound", value ? 1 : 0);

            PlayerPrefs.Save();

            // The null check lets the preference change before the audio manager exists; in that
            // case only the stored value changes.
            if(Audio.AudioManager.Instance != null)
                Audio.AudioManager.Instance.EnableSound(value);
        }
    }

    public static bool Magnifier
    {
        get => PlayerPrefs.GetInt("Magnifier", 1) > 0;
        
        set
        {
            PlayerPrefs.SetInt("Magnifier", value ? 1 : 0);

            PlayerPrefs.Save();

            if (FungiLocalInputController.Instance != null)
                FungiLocalInputController.Instance.SetMagnifierEnabledWithSpawn(value);
        }
    }

    public static int BlobSurfaceDownSampling
    {
        // Floors the read at 1, so a stored 0 or negative value reads back as 1.
        get => Mathf.Max(1, PlayerPrefs.GetInt("BlobSurfaceDownSampling", 1));
        
        set
        {
            PlayerPrefs.SetInt("BlobSurfaceDownSampling", value);

            PlayerPrefs.Save();

            // Rebuilds the render texture on the live blob surface, if there is one, after the
            // value changes.
            if (BlobSurface.Instance != null)
                BlobSurface.Instance.InitRenderTexture();
        }
    }

    public static bool UseBlobSurfaceOnHQ
    {
        get => false;
    }

    public static int HQBlobSurfaceDownsampling
    {
        get => 1;
    }

    public static int LQBlobSurfaceDownsampling
    {
        // Depends on the current screen size: 2560 wide gives 4, 1920 gives 2.
        get => Mathf.Max(Screen.width, Screen.height) > 1920 ? 4 : 2;
    }

    public static bool UseBlobSurface
    {
        get
        {
            return _useBlobSurface;
        }
        
        set
        {
            // Acts only on a change, so setting the same value twice does not re-run Activate or
            // Deactivate. The field is updated even when no blob surface exists.
            if(value != _useBlobSurface)
            {
                _useBlobSurface = value;

                if (BlobSurface.Instance == null)
                    return;

                if (value)
                    BlobSurface.Instance.Activate();
                else
                    BlobSurface.Instance.Deactivate();
            }
        }
    }

    public static int SpawnRangeDownSampling
    {
        get => Mathf.Max(1, PlayerPrefs.GetInt("SpawnRangeDownSampling", 1));
        
        set
        {
            PlayerPrefs.SetInt("SpawnRangeDownSampling", value);

            PlayerPrefs.Save();

            // Looked up by name on every set; if no such object is found, only the preference is
            // stored.
            GameObject go = GameObject.Find("SpawnRange2");

            if (go != null)
                go.GetComponent<SpawnRange2>().ReInitAllCamRenderTextures();
        }
    }

    public static int SpawnRangeBorder
    {
        // Defaults to 0; the setter stores any value without clamping.
        get => PlayerPrefs.GetInt("SpawnRangeBorder", 0);

        set
        {
            PlayerPrefs.SetInt("SpawnRangeBorder", value);

            PlayerPrefs.Save();

            GameObject go = GameObject.Find("SpawnRange2");

            if (go != null)
                go.GetComponent<SpawnRange2>().ReInitAllBorders();
        }
    }

    public static int FogDownSampling
    {
        get => Mathf.Max(1, PlayerPrefs.GetInt("FogDownsampling", 8));
        
        set
        {
            PlayerPrefs.SetInt("FogDownsampling", value);

            PlayerPrefs.Save();

            Fog.InstanceOrStaticNoFog.applyMaterial(true);
            Fog.InstanceOrStaticNoFog.UpdateToScreen();
        }
    }

    public static int TerrainDownSampling
    {
        get => Mathf.Max(1, PlayerPrefs.GetInt("TerrainDownSampling", 1));
        
        set
        {
            PlayerPrefs.SetInt("TerrainDownSampling", value);

            PlayerPrefs.Save();

            if (PetriTerrainRenderer.Instance != null)
                PetriTerrainRenderer.Instance.applyMaterial(true);
        }
    }

    public static int VSyncCount
    {
        // Like TargetFrameRate, the getter follows BatterySave (2 or 1), not the stored key.
        get => BatterySave ? 2 : 1;
        
        set
        {
            // The clamp to 0..2 applies to the stored key only; QualitySettings receives value as
            // passed.
            PlayerPrefs.SetInt("VSyncCount", Mathf.Clamp(value, 0, 2));

            PlayerPrefs.Save();

            QualitySettings.vSyncCount = value;
        }
    }

    public static float AmbigiousSeconds
    {
        get => 0.3f;
    }

    // not used, always false
    public static bool Glass
    {
        get => false;
        
        set
        {
            // The key is still stored and the fog still refreshed, although the getter always
            // returns false.
            PlayerPrefs.SetInt("Glass", value ? 1 : 0);

            PlayerPrefs.Save();

            Fog.InstanceOrStaticNoFog.applyMaterial(true);
        }
    }

    public static float DesktopZoomSensitivity
    {
        get => PlayerPrefs.GetFloat("ZoomSensitivity", 100f);

        set
        { 
            PlayerPrefs.SetFloat("ZoomSensitivity", value);

            PlayerPrefs.Save();

            // The as-cast yields null when the controller is not the desktop kind or is absent,
            // leaving only the stored preference.
            ViewportControllerDesktop c = ViewportController.Instance as ViewportControllerDesktop;

            if (c != null)
            {
                c.ZoomSensitivity = value;
            }
        }
    }
    public static bool DesktopInvertZoom
    {
        get => PlayerPrefs.GetInt("InvertZoom", 0) > 0;

        set
        {
            PlayerPrefs.SetInt("InvertZoom", value ? 1 : 0);

            PlayerPrefs.Save();

            ViewportControllerDesktop c = ViewportController.Instance as ViewportControllerDesktop;

            if (c != null)
            {
                c.InvertZoom = value;
            }
        }
    }

    /// <summary>
    /// adjusts sensitivity when using scroll wheel to drag / emulate touch inputs
    /// </summary>
    public static float DesktopScrollSensitivity
    {
        get => PlayerPrefs.GetFloat("ScrollSensitivity", 80f);

        set
        { 
            PlayerPrefs.SetFloat("ScrollSensitivity", value);

            PlayerPrefs.Save();

            ViewportController.Instance.ScrollSensitivity = value;
        }
    }

    private static int _cachedCutPrecision = -1;

    public static int SpawnRangeCutPrecision
    {
        get
        {
            // The cache starts at -1, so the first read loads the stored value (default 32) and
            // caches it. A cached 0, which the setter allows, is not above 0, so every later read
            // goes back to PlayerPrefs.
            if(_cachedCutPrecision > 0)
                return _cachedCutPrecision;

            _cachedCutPrecision = PlayerPrefs.GetInt("SpawnRangeCutPrecision", 32);
            return _cachedCutPrecision;
        }
        
        set
        {
            // Clamped to 0..32 before caching and storing, so 40 becomes 32.
            _cachedCutPrecision = Mathf.Clamp(value, 0, 32);

            PlayerPrefs.SetInt("SpawnRangeCutPrecision", _cachedCutPrecision);

            PlayerPrefs.Save();
        }
    }

    public static string Native_GetLastUsedPlayername()
    {
        // Empty string when no name has been stored.
        return PlayerPrefs.GetString("LastPlayername", string.Empty);
    }

    public static int TimesJoined
    {
        get => PlayerPrefs.GetInt("TimesJoined", 0);
    }

    public static void CountTimeJoined()
    {
        // Read, add one, write back: 3 stored joins become 4.
        PlayerPrefs.SetInt("TimesJoined", TimesJoined + 1);
        PlayerPrefs.Save();
    }

    public static void NativeSetLastUsedPlayername(string name)
    {
        // Null, empty and the placeholder names Player and Player2 to Player9 are ignored, so a
        // stored custom name is not replaced by them.
        if (string.IsNullOrEmpty(name))
            return;

        if (name == "Player") return;
        if (name == "Player2") return;
        if (name == "Player3") return;
        if (name == "Player4") return;
        if (name == "Player5") return;
        if (name == "Player6") return;
        if (name == "Player7") return;
        if (name == "Player8") return;
        if (name == "Player9") return;

        PlayerPrefs.SetString("LastPlayername", name);
    }

    public static bool NativeIsFirstTime
    {
        // An unset key reads as 1, so a fresh install counts as the first time.
        get => PlayerPrefs.GetInt("FirstTime", 1) == 1;

        set => PlayerPrefs.SetInt("FirstTime", value ? 1 : 0);
    }

    public static int BurstTipsGotten => PlayerPrefs.GetInt("BurstTips", 0);

    public static void IncreaseBurstTip(bool setToNeverAgain)
    {
        // With setToNeverAgain the counter jumps to MaxBurstTips (5); otherwise it adds one, e.g.
        // 2 becomes 3, with no upper cap.
        PlayerPrefs.SetInt("BurstTips", setToNeverAgain ? MaxBurstTips : PlayerPrefs.GetInt("BurstTips", 0) + 1);
    }

    public static int DetachTipsGotten => PlayerPrefs.GetInt("DetachTips", 0);

    public static void IncreaseDetachTip(bool setToNeverAgain)
    {
        // Same scheme; setToNeverAgain jumps to MaxDetachTips (3).
        PlayerPrefs.SetInt("DetachTips", setToNeverAgain ? MaxDetachTips : PlayerPrefs.GetInt("DetachTips", 0) + 1);
    }

    public static bool BurstRipples => false;

    /// <summary>
    /// True while fewer than 4 joins are counted or not every powerup tip has been received; 4
    /// joins with AllPowerups unset still gives true.
    /// </summary>
    public static bool ShouldCreateTipManager => TimesJoined < GameConstants.IngameTipsTimesJoined || !AllPowerupTipsReceived;

    public static bool ShouldGiveBasicTips => TimesJoined < GameConstants.IngameTipsTimesJoined;

    public static bool AllPowerupTipsReceived
    {
        get => PlayerPrefs.GetInt("AllPowerups", 0) > 0;

        set
        {
            PlayerPrefs.SetInt("AllPowerups", value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }
}
