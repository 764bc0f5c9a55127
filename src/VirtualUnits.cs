using UnityEngine;

// The spawn preview units of an InputSpawnHandle: taken from their pools, they follow the handle,
// stay out of the simulation and go back to their pool once the handle has finished or aborted.

public class VirtualNode : Node
{
    public InputSpawnHandle spawnHandle;

    public static VirtualNode Create(InputSpawnHandle spawnHandle, Session session)
    {
        var node = Pool.Pools.VirtualNodePool.Get(-1);
        node.spawnHandle = spawnHandle;
        node.SetMods(session.Mods);
        node.BindToFungi(spawnHandle.Origin.Fungi);
        node.SetEnergy(spawnHandle.NewNodeEnergy);
        node.OnStart();
        return node;
    }

    /// <summary>
    /// Always the handle's target, so the node is where a spawn would land.
    /// </summary>
    public override Vector2 Position
    {
        get => spawnHandle == null ? _position : spawnHandle.TargetPosition;
        set => _position = value;
    }

    void Update()
    {
        if (spawnHandle.HasFinishedOrAborted || spawnHandle.OriginDestroyed)
            ReturnToPool();
    }

    public override void FixedUpdate() { }

    protected override void Reset()
    {
        base.Reset();
        spawnHandle = null;
    }
}

public class VirtualAxon : Axon
{
    public const float Z = 7f;

    public InputSpawnHandle spawnHandle;

    /// <summary>
    /// Links the origin to the handle's virtual node without hooking into either node.
    /// </summary>
    public static VirtualAxon Create(InputSpawnHandle spawnHandle, Session session)
    {
        var axon = Pool.Pools.VirtualAxonPool.Get(-1);
        axon.spawnHandle = spawnHandle;
        axon.SetMods(session.Mods);
        axon.BindToFungi(spawnHandle.Origin.Fungi);
        axon._from = spawnHandle.Origin;
        axon._to = spawnHandle.SpawnVirtualNode;
        axon.HasFromTo = true;
        axon.OnStart();
        return axon;
    }

    public override bool IsVirtual => true;

    void Update()
    {
        if (spawnHandle.HasFinishedOrAborted || spawnHandle.OriginDestroyed)
            ReturnToPool();
    }

    public override void FixedUpdate() { }

    public override void ValidateAnchors() { }
}

/// <summary>
/// The axon of a powerup grab (PowerupRenderer.OnPowerubGrab): it follows no spawn handle and goes
/// back to its pool after the grab time.
/// </summary>
public class VirtualGrabAxon : Axon
{
    public static VirtualGrabAxon Create(Node grabber)
    {
        var axon = Pool.Pools.VirtualGrabAxonPool.Get(-1);
        axon._from = axon._to = grabber;
        axon.HasFromTo = true;
        return axon;
    }

    public override bool IsVirtual => true;

    public override void FixedUpdate() { }

    public override void ValidateAnchors() { }
}

public class VirtualPowerup : Powerup
{
    public InputSpawnHandle spawnHandle;

    public static VirtualPowerup Create(InputSpawnHandle spawnHandle, Session session)
    {
        var powerup = Pool.Pools.VirtualPowerupPool.Get(-1);
        powerup.spawnHandle = spawnHandle;
        powerup.SetMods(session.Mods);
        powerup.FollowPowerupType();
        powerup.OnStart();
        return powerup;
    }

    /// <summary>
    /// Shows the type of the powerup the origin holds, which may arrive during the drag.
    /// </summary>
    void FollowPowerupType()
    {
        if (spawnHandle.CanUsePowerup) SetPowerupType(spawnHandle.PotentialPowerup.PowerupType);
    }

    void Update()
    {
        if (spawnHandle.HasFinishedOrAborted || spawnHandle.OriginDestroyed)
            ReturnToPool();
        else
            FollowPowerupType();
    }

    public override void FixedUpdate() { }
}
