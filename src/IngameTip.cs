using System;
using Mobile;
using Pool;

/// <summary>
/// An ingame tip to be displayed based on a certain criteria.
/// Currently, it is a dialougue bubble on top of the node.
/// </summary>
public abstract class IngameTip : PoolEntity
{
	protected IngameTipType tipType;
	protected BaseUnit unit;
	protected Node node;
	protected Powerup powerup;

	protected static int _newTipCounter = 0;

	public enum IngameTipType
	{
		None,
		Powerup,
		FirstNode,
		Invert,
		Leech
	}

	protected abstract void UpdatePosition();
	protected abstract void UpdateVisibility(bool visible);
	public abstract void UpdateText(string text);
	/// <summary>
	/// Each read hands out the next key and bumps the counter, so every created tip gets a distinct
	/// pool key.
	/// </summary>
	protected static int NewTipKey => _newTipCounter++;

	protected virtual void Init(IngameTipType type, BaseUnit unit)
	{
		this.unit = unit;
		this.tipType = type;
		// Exactly one of powerup and node is non-null for a given unit; the tip type decides which
		// one the switch below reads.
		this.powerup = unit as Powerup;
		this.node = unit as Node;

		switch (tipType)
		{
			case IngameTipType.Powerup:
				UpdateText(Powerups.PowerupTipText(powerup.PowerupType));
				// Hidden while the powerup's node is still spawning; Update keeps re-checking this
				// each frame.
				UpdateVisibility(!powerup.CurrentNode.IsSpawning);
				break;
			case IngameTipType.Leech:
				UpdateText(UnityEngine.Random.value < 0.5f ? "I can't move!" : "I'm stuck!");
				UpdateVisibility(visible: true);
				break;
			case IngameTipType.Invert:
				UpdateText("Drag back here to change direction");
				UpdateVisibility(visible: true);
				break;
			case IngameTipType.FirstNode:
				UpdateText("Drag me");
				UpdateVisibility(!node.IsSpawning);
				break;
			default:
				break;
		}

		// Position is set once here so the tip never shows at a stale spot before its first
		// Update.
		UpdatePosition();
	}

	public void Destroy()
	{
		base.ReturnToPool();
	}

	protected virtual void Update()
	{
		// The tip follows its unit's lifetime: once the unit is gone or pooled, the tip returns
		// itself to the pool.
		if (unit == null || unit.IsReturningToPoolOrInPool)
		{
			base.ReturnToPool();
			return;
		}
		
		switch (tipType)
		{
			case IngameTipType.Powerup:
				//In some cases, the powerup node is unavailable due to fungi dying but these are all covered in Pool.ReturnToPool hook
				//Here we catch all other cases where a powerup might be leaving. I.e. If a leech takes it.
				if (powerup.State != Powerup.PowerupState.Arrived)
				{
					base.ReturnToPool();
					return;
				}
				UpdateVisibility(!powerup.CurrentNode.IsSpawning);
				break;
			case IngameTipType.FirstNode:
				UpdateVisibility(!node.IsSpawning);
				break;
			default:
				break;
		}

		UpdatePosition();
	}

	protected override void OnDidReturnToPool()
	{
		base.OnDidReturnToPool();

		// Clear references so a pooled tip holds no units alive and Update cannot act on stale
		// ones.
		this.tipType = IngameTipType.None;
		this.unit = null;
		this.powerup = null;
		this.node = null;
	}
}
