/*
 * Carries spawn requests between input, simulation and network. SpawnOptions holds the fungi,
 * origin and target keys, the spawn type, the position and the energy figures, and Cost derives
 * the spend from them. FromMessage copies a network message field by field and casts its integer
 * type to SpawnTypes. RemoteSpawnOptions adds the tick and the keys of the created node and axon,
 * built either from a message or from a local SpawnOptions plus those keys. InputSpawnHandleResult
 * wraps either a spawn request or an axon invert request, leaving the other field null.
 */
using UnityEngine;

public class InputSpawnHandleResult
{
    public SpawnOptions SpawnOptions;
    public SpawnInvertAxon InvertOptions;

    public InputSpawnHandleResult(SpawnOptions spawnOptions)
    {
        SpawnOptions = spawnOptions;
    }

    public InputSpawnHandleResult(SpawnInvertAxon invertOptions)
    {
        InvertOptions = invertOptions;
    }

    /// <summary>
    /// Leaves both fields null.
    /// </summary>
    public InputSpawnHandleResult() {}
}

public class SpawnInvertAxon
{
    public int AxonKey;
    public bool ShouldInvert;

    public SpawnInvertAxon(int axonKey, bool shouldInvert)
    {
        AxonKey = axonKey;
        ShouldInvert = shouldInvert;
    }
}

public partial class SpawnOptions {
    public int FungiKey;
    public int OriginKey;
    public int TargetKey;
    public SpawnTypes SpawnType;
    
    public int OriginPureEnergy;
    public int TotalPureEnergy;
    public int NewPureNodeEnergy;
    public int TargetUnitPureEnergy;

    /// <summary>
    /// For example, TotalPureEnergy 30 with NewPureNodeEnergy 10 gives a Cost of 20. GrabPU options
    /// set NewPureNodeEnergy to 0, so their Cost equals the full distance energy.
    /// </summary>
    public int Cost {
        get {
            return TotalPureEnergy - NewPureNodeEnergy;
        }
    }

    public enum SpawnTypes {
        New,
        Merge,
        Leech,
        GrabPU,
        Invalid
    }

    public static SpawnOptions FromMessage(Network.Bidirectional.SpawnOptionsMsg msg)
    {
        return new SpawnOptions
        {
            FungiKey = msg.FungiKey,
            OriginKey = msg.OriginKey,
            TargetKey = msg.TargetKey,
            SpawnType = (SpawnOptions.SpawnTypes)msg.SpawnType,
            WorldPos = msg.WorldPos,

            OriginPureEnergy = msg.OriginPureEnergy,
            TotalPureEnergy = msg.TotalPureEnergy,
            NewPureNodeEnergy = msg.NewNodePureEnergy,
            TargetUnitPureEnergy = msg.TargetUnitPureEnergy,

            EngagedPowerupKey = msg.EngagedPowerupKey
        };
    }

    /// <summary>
    /// -1 stands for no engaged powerup, matching what SpawnHandle writes when no powerup is used.
    /// </summary>
    public int EngagedPowerupKey = -1;
}

public class RemoteSpawnOptions : SpawnOptions
{
    public int Ticks;
    public int NewNodeKey; // to be filled on spawn
    public int NewAxonKey; // to be filled on spawn

    public static RemoteSpawnOptions FromMessage(Network.Bidirectional.SpawnOptionsMsg msg)
    {
        // A null message gives null instead of an object.
        if (msg == null) return null;

        return new RemoteSpawnOptions
        {
            Ticks = msg.Ticks,
            FungiKey = msg.FungiKey,
            OriginKey = msg.OriginKey,
            TargetKey = msg.TargetKey,
            SpawnType = (SpawnOptions.SpawnTypes)msg.SpawnType,
            WorldPos = msg.WorldPos,

            OriginPureEnergy = msg.OriginPureEnergy,
            TotalPureEnergy = msg.TotalPureEnergy,
            NewPureNodeEnergy = msg.NewNodePureEnergy,
            TargetUnitPureEnergy = msg.TargetUnitPureEnergy,

            EngagedPowerupKey = msg.EngagedPowerupKey,
            NewNodeKey = msg.NewNodeKey,
            NewAxonKey = msg.NewAxonKey,
        };
    }


    /// <summary>
    /// Ticks is not copied and stays 0, while the node and axon keys come from the arguments.
    /// </summary>
    public static RemoteSpawnOptions FromRegular(SpawnOptions options, int newNodeKey, int newAxonKey)
    {
        return new RemoteSpawnOptions
        {
            FungiKey = options.FungiKey,
            OriginKey = options.OriginKey,
            TargetKey = options.TargetKey,
            SpawnType = options.SpawnType,
            WorldPos = options.WorldPos,

            OriginPureEnergy = options.OriginPureEnergy,
            TotalPureEnergy = options.TotalPureEnergy,
            NewPureNodeEnergy = options.NewPureNodeEnergy,
            TargetUnitPureEnergy = options.TargetUnitPureEnergy,

            EngagedPowerupKey = options.EngagedPowerupKey,
            NewNodeKey = newNodeKey,
            NewAxonKey = newAxonKey,
        };
    }
}
