/*
 * Holds an integer energy amount and the leech relationship between units. SendEnergy moves energy
 * to a receiver, drawing from LeechingFrom while leeching, and destroys the giver when it runs
 * dry. SetIsLeeched subscribes to the leecher's WillReturnToPool, so the link is cleared when the
 * leecher leaves; Reset and OnWillReturnToPool unsubscribe again.
 */
using System;
using System.IO;
using UnityEngine;
using Util;

public abstract class EnergyUnit : BaseUnit, IComparable
{
    public Action<EnergyUnit, Node> OnIsLeechedByNode;
    public int _pureEnergy;
    #region Pooling

    protected override void Reset()
    {
        base.Reset();
        if (IsLeeched && LeechedBy != null)
            LeechedBy.WillReturnToPool -= leechedByUnitWillDestroy;
        LeechingFrom = null;
        LeechedBy = null;
        IsLeeched = false;
        IsLeeching = false;
        _pureEnergy = 0;
        OnIsLeechedByNode = null;
    }

    #endregion

    public override SuperGrid2D.IConvex2D GetSmallShape()
    {
        return new SuperGrid2D.Point(Position);
    }
    public override SuperGrid2D.IConvex2D GetTShape()
    {
        return GetSmallShape();
    }

    public abstract bool IsFull { get; }

    public virtual float StarValue => 0;

    public override int Energy => _pureEnergy;

    public virtual float CoreRadius => 0.5f;

    public virtual string UnitName => string.Empty;

    public virtual int CategoryKey => -1;

    public virtual bool HasStartedPlaying => true;

    protected override void OnWillReturnToPool()
    {
        base.OnWillReturnToPool();
        if (IsLeeched && UnitType != UnitTypes.Powerup)
            LeechedBy.WillReturnToPool -= leechedByUnitWillDestroy;
    }

    public void SetEnergy(int amount)
    {
        _pureEnergy = amount;
    }

    public EnergyUnit LeechingFrom { get; protected set; }


    public Node LeechedBy { get; protected set; }

    /// <summary>
    /// Also hooks willDestroyCallback to this unit's own return, so the leecher learns when its
    /// victim leaves.
    /// </summary>
    public virtual void SetIsLeeched(Node by, Action<BaseUnit> willDestroyCallback)
    {
        LeechedBy = by;
        IsLeeched = true;
        WillReturnToPool += willDestroyCallback;
        by.WillReturnToPool += leechedByUnitWillDestroy;
        
        if(!ReferenceEquals(by, null))
            OnIsLeechedByNode?.Invoke(this, by);
        
        SharedRenderer?.SetLeechZ();
    }

    protected virtual void StopIsLeeched()
    {
        IsLeeched = false;
        LeechedBy.WillReturnToPool -= leechedByUnitWillDestroy;
        LeechedBy = null;
        SharedRenderer?.SetLeechZ();
    }

    private void leechedByUnitWillDestroy(BaseUnit unit)
    {
        if (LeechedBy != unit)
            Debug.LogWarning("Destroying leechedBy isnt unit");
        StopIsLeeched();
        LeechedBy = null;
    }

    /// <summary>
    /// Sends energy to a receiver, taking into account the leeching status of objects.
    /// </summary>
    /// <returns>The amount of energy that was actually sent</returns>
    public int SendEnergy(int pureAmount, EnergyUnit receiver, bool lonelyLeech = false)
    {
        if(Frozen || receiver.Frozen || receiver.IsFull || pureAmount == 0)
            return 0;
        var giver = IsLeeching && !lonelyLeech ? LeechingFrom : this;
        if (giver._pureEnergy < pureAmount)
            pureAmount = giver._pureEnergy;
        giver._pureEnergy -= pureAmount;
        receiver._pureEnergy += pureAmount;
        if (giver._pureEnergy <= 0)
            giver.OnEnergyDepleted();
        return pureAmount;
    }

    public virtual void OnEnergyDepleted()
    {
        if(!Frozen)
            SmoothDestroy();
    }

    /// <summary>
    /// Sorts by energy, highest first: with this at 10 and the other at 20, the result is 1, so
    /// this sorts after. Non-Node objects compare as equal.
    /// </summary>
    public int CompareTo(object obj)
    {
        var other = obj as Node;
        if (other == null)
            return 0;
        if (other.Energy > Energy)
            return 1;
        if (other.Energy < Energy)
            return -1;
        return 0;
    }

    #region Serialize

    public override void Serialize(BinaryWriter writer)
    {
        Serialization.WriteVector2(Position, writer);
        writer.Write(_pureEnergy);
    }

    /// <summary>
    /// Reads in the same order Serialize writes: position, then energy.
    /// </summary>
    public override void Deserialize(BinaryReader reader)
    {
        Position = Serialization.ReadVector2(reader);
        _pureEnergy = reader.ReadInt32();
    }

    #endregion
}
