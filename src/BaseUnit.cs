/*
 * Base for pooled game units, giving them identity by Key, shapes, energy, serialization hooks and
 * interaction callbacks. Pool return runs in two phases: OnWillReturnToPool starts the renderer's
 * exit and fires WillReturnToPool so dependants such as axons can react, then OnDidReturnToPool
 * calls Reset. Reset clears mods, flags and event subscribers for reuse.
 */
using System;
using System.IO;
using UnityEngine;
using Util;

public abstract class BaseUnit : Pool.PoolEntity, ISerializableUnit
{
    public ISharedUnitRendererProperties SharedRenderer;

    public Action<BaseUnit> WillReturnToPool;
    public Action<BaseUnit> OnAnchorized;

    protected Mods mods;
    
    public bool WasDeserialized = false;
    protected Vector2 _position;

    public abstract UnitTypes UnitType { get; }
    public abstract int Energy { get; }
    
    public abstract SuperGrid2D.IConvex2D GetSmallShape();
    public abstract SuperGrid2D.IConvex2D GetTShape();
    
    public abstract bool IsBurstingAndTransporting { get; }

    #region Serialize

    public abstract void Serialize(BinaryWriter writer);
    public abstract void Deserialize(BinaryReader reader);
    public virtual void OnStart()
    {
        SharedRenderer?.OnStartAfterInit();
    }

    #endregion

    #region ResetAndPooling

    protected override void OnDidReturnToPool()
    {
        Reset();
    }

    protected override void OnWillReturnToPool()
    {
        base.OnWillReturnToPool();
        SharedRenderer?.SmoothVirtualDestroy();
        WillReturnToPool?.Invoke(this);
    }

    protected virtual void Reset()
    {
        SharedRenderer?.Reset();
        WasDeserialized = false;
        mods = null;
        // Dropping the subscribers keeps a reused instance from notifying listeners of its
        // previous life.
        WillReturnToPool = null;
    }

    #endregion

    public void SetMods(Mods mods)
    {
        this.mods = mods;
    }
    public Mods Mods => mods;

    public virtual bool Frozen => false;

    public virtual bool IsAnchor => false;
    
    public bool IsLeeched { get; protected set; }

    public bool IsLeeching { get; protected set; }

    public bool IsBursting { get; protected set; }

    public virtual bool IsRapid => false;
    
    public virtual Vector2 Position
    {
        get => _position;
        set => _position = value;
    }

    /// <summary>
    /// Delays the pool return by the renderer's DestroyTime plus 0.05 seconds so its exit can play;
    /// units without a renderer return immediately.
    /// </summary>
    public virtual void SmoothDestroy()
    {
        ReturnToPool(SharedRenderer == null ? 0 : SharedRenderer.DestroyTime + .05f);
    }

    #region InteractionCallbacks

    public virtual void OnClickAction() { }

    public virtual void OnDoubleClickAction() { }

    public virtual void OnDragStart(Vector3 worldPos) { }
    public virtual void OnDragEnd(Vector3 worldPos) { }
    public virtual void OnDrag(Vector3 worldPos) { }

    public virtual void OnStartHover() { }

    public virtual void OnEndHover() { }

    public virtual void OnOutOfBounds() { }
    
    public virtual bool IsLinkedTo(Node node, out Axon linkedAxon)
    {
        linkedAxon = null;
        return false;
    }
    
    public override bool Equals(object other)
    {
        var unit = other as BaseUnit;
        if (unit == null)
            return false;

        // Units count as equal when their keys match, and GetHashCode is based on Key too.
        return Key == unit.Key;
    }

    #endregion
    
    public enum UnitTypes
    {
        Node,
        Food,
        Axon,
        Powerup
    }

    /// <summary>
    /// Hashes the same Key that Equals compares, so units work consistently in hashed collections.
    /// </summary>
    public override int GetHashCode()
    {
        return Key.GetHashCode();
    }

    /// <summary>
    /// Overrides call this first, so WasDeserialized is set before they resolve references.
    /// </summary>
    public virtual void FinalizeDeserialization(UnitManager unitManager)
    {
        WasDeserialized = true;
    }

    public virtual void FixedUpdate() {}
    
}
