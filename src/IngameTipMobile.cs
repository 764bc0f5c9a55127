/*
 * Mobile tip drawn as a pooled UI element with a TMP text and positioned over its unit within a
 * canvas. Create takes a tip from the pool and stores the parent rect before Init. The overridden
 * Init then reparents the tip before the base Init sets its text, visibility and position.
 */
using UnityEngine;
using Mobile;
using Pool;
using TMPro;

public class IngameTipMobile : IngameTip
{
	public TMP_Text TipText;
	public RectTransform rectTransform;
	private RectTransform parentRectTransform;

	public static IngameTipMobile Create(IngameTipType type, BaseUnit unit, RectTransform parentRectTransform)
	{
		var tip = Pools.IngameMobileTipPool.Get(IngameTip.NewTipKey);
		tip.parentRectTransform = parentRectTransform;
		tip.Init(type, unit);
		return tip;
	}

	protected override void Init(IngameTipType type, BaseUnit unit)
	{
		//The transform is the container object
		transform.SetParent(parentRectTransform.transform);
		// The base Init calls UpdatePosition, which needs parentRectTransform, so the parent must
		// already be set at this point.
		base.Init(type, unit);
	}

	protected override void OnDidReturnToPool()
	{
		base.OnDidReturnToPool();

		//Reset all props
		this.parentRectTransform = null;
	}

	protected override void UpdatePosition()
	{
		//Convert screen delta back to world space to avoid tip movement during camera transform
		var delta = (Vector3)ViewportController.Instance.ScreenDeltaToWorldDelta(new Vector2(-36f, 30.0000019f), GameConstants.ReferenceResolution);
		// The target is the unit's world position plus a fixed screen offset converted to world
		// units, which is then mapped into the parent rect.
		UIWorldPositioner.PositionElement(this.rectTransform, parentRectTransform, unit.transform.position + delta);
	}

	public override void UpdateText(string text)
	{
		TipText.text = text;
	}

	protected override void UpdateVisibility(bool visible)
	{
		// Hiding scales the tip to zero instead of deactivating it, so Update keeps running and
		// can show the tip again.
		transform.localScale = visible ? Vector3.one : Vector3.zero;
	}
}
