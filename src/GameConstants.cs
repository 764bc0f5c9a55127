/*
 * Holds game-wide tuning values, mostly as compile-time constants. It also has a few computed or
 * stateful members: static readonly colors and vectors, a map-size limit read from the device, and
 * two counters that advance on each read to hand out staggered tick offsets.
 */
using UnityEngine;

public class GameConstants
{
    public const bool OverrideDevelopmentBuild = false;

    public const bool FullVersionExists = false;

    public const string FullVersionURLiOS = "https://fullversion.example";

    public const string FullVersionURLAndroid = "https://fullversion.example";

    public const bool MobileAdsEnabled = true;

    public const int CompatibilityVersion = 22;

    public const int MaxNodesPerFungi = 256;

    public const int MaxPlayersEver = 100;

    public const int MaxPlayernameLength = 20;

    public const int MaxChatLength = 50;

    public const int StarCheckTicks = 100;

    /// <summary>
    /// Read from the running device's graphics capabilities on every access, so it can differ
    /// between machines and cannot be a const.
    /// </summary>
    public static int MaxMapSize => SystemInfo.maxTextureSize;

    public const int BlobSurfaceLayer = 31;

    public const float FirstTimeMeasureSeconds = 10f;

    public const float FirstTimeLowQualityTreshold = 47f;

    public const float BuildMapDelaySeconds = 15f;

    public const long BuildMapBreatheMs = 1;

    public const float AudioTransportMinUpdateTime = 0.15f;

    public const float AudioActionSoundBreakoutSize = 90f;

    public const float AudioTransportBreakoutSize = 20f;

    public const float MigrationServerControllerTimeout = 60f;

    public const float RecoverServerControllerTimeout = 60f;

    public const float ClientConnectionProcessTimeout = 20f;

    public const float PlayRetryWaitFirst = 4f;

    public const float PlayRetryWaitLatter = 2f;

    public const int PlayRetryMaxAttempts = 3;

    public const int PlayRetryOnDifferentQueueMaxAttempts = 3;

    public const int DefaultSyncThrottle = 5;

    public const bool DefaultAFK = true;

    public const int IngameTipsTimesJoined = 4;

    public const int HallOfFameLimit = 3;

    /// <summary>
    /// The migrate reconnect values are ordered min &lt; max &lt; total (1, 10, 30), and the
    /// recover ones below likewise (0.5, 3, 12).
    /// </summary>
    public const float MigrateReconnectMinWaitTime = 1f;

    public const float MigrateReconnectMaxWaitTime = 10f;

    public const float MigrateReconnectTotalTimeout = 30f;

    public const float RecoverReconnectMinWaitTime = 0.5f;

    public const float RecoverReconnectMaxWaitTime = 3f;

    public const float RecoverReconnectTotalTimeout = 12f;

    public const int AutoRectifyTicks = 50;

    public const int IdleCheckTicks = 200;

    public const int ServerAiCheckTicks = 50;

    // on low ENERGY OR suicide, finally disconnect
    public const float AutoKillDelay = 5f;

    public const float MaxTerrainRadius = 1024;

    public const int MaxNodeEnergy = 1000000;

    public const float SearchGridCellSize = 48f;

    public const float VisibilitySafetyRadiusMul = 1.25f;

    public const string DefaultAccessKey = "";

    public const int ZeroZeroHackEnergy = -9999;

    /// <summary>
    /// Colors are static readonly rather than const because C# allows const only for built-in
    /// types, not for structs such as Color.
    /// </summary>
    public static readonly Color TerrainColor = new Color(0.79f, 0.79f, 0.79f, 1f);

    /// <summary>
    /// Same gray as TerrainColor.
    /// </summary>
    public static readonly Color FogColor = new Color(0.79f, 0.79f, 0.79f, 1f);

    public const float GlassParallax = 8f;

    public const int MaxAccumulatedColorComponentValue = 525;

    /// <summary>
    /// The three-argument Color constructor sets alpha to 1, so these three are opaque pure red,
    /// green and blue.
    /// </summary>
    public static readonly Color InvalidColor = new Color(1f, 0f, 0f);

    public static readonly Color MergeColor = new Color(0f, 1f, 0f);

    public static readonly Color LeechColor = new Color(0f, 0f, 1f);

    public static readonly Color FoodCoreColor = new Color(0.75f, 0.75f, 0.75f, 1f);

    public static readonly Color TriangleCoreColor = new Color(1f, 0.5f, 0.5f, 1f);

    public const float HoverUIWidth = 200f;

    public const float HoverUIHeight = 200f;

    public const float HoverPowerupPixelSize = 50f;

    /// <summary>
    /// Same value as InputTargetUnitSearchRange below.
    /// </summary>
    public const float MinSpawnDistanceFromNode = 1.7249999f;

    public const float HoverUIFocusRadius = 100f;

    public const float HoverPowerupYOffset = 75f;

    public static readonly Vector2 ReferenceResolution = new Vector2(1480, 720);

    public const float StartZoom = 14f;

    public const float DoubleTapTime = 0.3f;

    public const float InactiveBlinkTempo = 0.25f;

    public const float DefaultBlinkTempo = 0.15f;

    public const float ShakeIntensity = 0.015f;

    public const float ShakeSpeedMul1 = 41f;

    public const float ShakeSpeedMul2 = 47f;

    public const float ShakeSpeedMul3 = 51f;

    public const float ShakeSpeedMul4 = 38f;

    public const float NodeSpawnAnimationDuration = 0.4f;

    public const float AxonSpawnAnimationDuration = 0.4f;

    public const float AxonContractDuration = 0.5f;

    public const float EngagedSpringScale = 5f;

    public static readonly Vector3 MinPowerupScale = new Vector3(1, 1, 1);

    public const float SafeGameObjectDestroyTime = 1f;

    public const float TriangleFogRangeMultiplier = 3f;

    /// <summary>
    /// PowerupRadius and MinPowerupRadius currently hold the same value, 1.
    /// </summary>
    public const float PowerupRadius = 1f;

    public const float MinPowerupRadius = 1.0f;

    public const float SpawnDistanceMaxCoreMul = 1.15f;

    public const float CircleColliderHotspotFactor = 0.6325f;


    //target unit that is pointed at while tapping/clicking the display

    public const float InputTargetUnitSearchRange = 1.7249999f;

    /// <summary>
    /// A const is not derived from the range above, so this must be recomputed by hand if that
    /// range changes: 1.7249999 × 1.7249999 ≈ 2.9756246.
    /// </summary>
    public const float InputTargetUnitSearchRangeSquared = 2.9756246f; // 1.7249999f ^ 2

    public const float InputTargetUnitSearchRangeTouch = 1.7249999f;

    /// <summary>
    /// The touch pair is separate from the mouse pair, so changing one pair leaves the other as it
    /// is.
    /// </summary>
    public const float InputTargetUnitSearchRangeSquaredTouch = 2.9756246f; // 1.7249999f ^ 2 

    public const float TouchMinDragDuration = 0.08f;



    public const byte InBoundsFixedTicks = 20;

    public const byte InteractiveUnitSizeTicks = 10;


    /// <summary>
    /// Backing counter for NextInBoundsTickOffset; because it starts at 0, the first read returns
    /// 1, not 0.
    /// </summary>
    private static byte _inBoundsTickOffset = 0;

    private static byte _interactiveUnitSizeTickOffset = 0;

    /// <summary>
    /// Each read advances a shared counter, so successive callers get staggered offsets. It cycles
    /// 1..20 and then 0, bounded by InBoundsFixedTicks.
    /// </summary>
    public static byte NextInBoundsTickOffset
    {
        get
        {
            // The increment comes before the bound check. At 20 the next read makes 21, which
            // exceeds the bound and is reset to 0, so one full cycle spans 21 reads and the byte
            // never wraps.
            _inBoundsTickOffset++;
            if(_inBoundsTickOffset > InBoundsFixedTicks)
            {
                _inBoundsTickOffset = 0;
            }
            return _inBoundsTickOffset;
        }
    }

    /// <summary>
    /// Each read advances a shared counter that cycles 1..10 and then 0, bounded by
    /// InteractiveUnitSizeTicks. Reading it is a side effect.
    /// </summary>
    public static byte NextInteractiveUnitSizeTickOffset
    {
        get
        {
            // With a bound of 10, one cycle spans 11 reads. This counter is separate from the
            // in-bounds one, so reading one does not shift the other.
            _interactiveUnitSizeTickOffset++;
            if (_interactiveUnitSizeTickOffset > InteractiveUnitSizeTicks)
            {
                _interactiveUnitSizeTickOffset = 0;
            }
            return _interactiveUnitSizeTickOffset;
        }
    }

    /// <summary>
    /// Instance auto-property, so unlike every other member here it needs a GameConstants object to
    /// read.
    /// </summary>
    public float BlobBoxes { get; set; }

    public const int DefaultAreaPerPlayer = 3000;

    public const int DefaultTargetEnergyPerFungi = 100000;

    public const int DefaultSpawnEnergy = 1000;

    public const int DefaultRewardedSpawnEnergy = 25000;

    public const int DefaultApproxSpawnBoost = 32000;

    public const int DefaultAxonLength = 8;

    public const int DefaultBulkPowerupMass = 10000;

    public const int DefaultTransferRate = 7; // takes ~8 ticks to reach target

    public const int DefaultLeechRate = 18;

    public const int DefaultTravelUnitsPerUnit = 5; // should correspond to about 1/(1000/tick)

    public const int DefaultPowerupTravelSpeed = 1; // should correspond to about 1/(1000/tick)

    public const int DefaultRangeUpgradeCost = 250;

    public const int DefaultRangeUpgradeMaxLevelZeroBased = 10;

    public const float DefaultRangeUpgradeLengthIncrement = 1.7f;

    public const float TakeOverFactor = 0.5f;

    /// <summary>
    /// DefaultMaxNodeEnergy (256000) is lower than MaxNodeEnergy (1000000) above.
    /// </summary>
    public const int DefaultMaxNodeEnergy = 256000;

    public const float DefaultOmit = 0.1f;

    public const int DefaultMaxEnergyDensity = 50000;

    public const bool DefaultSymmetricTerrain = false;

    public const int DefaultPowerupsPerPlayer = 4;


    public const float AnchorTHalfSize = 1.25f;

    public const bool DefaultAnchor = true;

    public const float SeeAllFadeTime = 1.0f;
}
