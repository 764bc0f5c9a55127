/*
 * Web tip that draws nothing itself. It stores a normalized screen position, text and visibility
 * in public fields for the web manager to send. Each Update runs the base tracking, compares these
 * values with the last reported ones and invokes OnChange when any of them differs.
 */
using UnityEngine;
using Mobile;
using Pool;
using System;

public class IngameTipWeb : IngameTip
{
	public Action<IngameTipWeb> OnDestroyed;
	public Action OnChange;

	private float prevX01;
	private float prevY01;
	private bool prevVisible;
	private string prevText;
	public float currentX01;
	public float currentY01;
	public string CurrentText;
	public bool CurrentVisible;

	public static IngameTipWeb Create(IngameTipType type, BaseUnit unit, Action onChange)
	{
		var tip = Pools.IngameTipWebPool.Get(IngameTip.NewTipKey);
		tip.OnChange = onChange;
		tip.Init(type, unit);
		return tip;
	}

	protected override void Init(IngameTipType type, BaseUnit unit)
	{
		// The previous position starts at -1, so the first Update after Init normally reports a
		// change.
		this.prevX01 = -1;
		this.prevY01 = -1;
		base.Init(type, unit);
	}

	protected override void UpdatePosition()
	{
		var pos = Camera.main.WorldToScreenPoint(unit.transform.position);
		// Dividing by the screen size gives 0 to 1 for points on screen. For example, x 480 on a
		// 960-wide screen gives 0.5; points off screen fall outside that range.
		currentX01 = pos.x / Screen.width;
		currentY01 = pos.y / Screen.height;
	}

	public override void UpdateText(string text)
	{
		this.CurrentText = text;
	}

	protected override void UpdateVisibility(bool visible)
	{
		this.CurrentVisible = visible;
	}

	protected override void OnDidReturnToPool()
	{
		base.OnDidReturnToPool();

		// OnDestroyed fires before the handlers are cleared so the manager can drop this tip.
		// Clearing them keeps a reused pooled tip from calling the previous manager.
		this.OnDestroyed?.Invoke(this);
		prevText = null;
		prevVisible = false;

		OnDestroyed = null;
		OnChange = null;
	}

	protected override void Update()
	{
		base.Update();

		if (currentX01 != prevX01 || currentY01 != prevY01 || CurrentText != prevText || CurrentVisible != prevVisible)
		{
			OnChange?.Invoke();
			prevX01 = currentX01;
			prevY01 = currentY01;
			prevText = CurrentText;
			prevVisible = CurrentVisible;
		}
	}
}
