/*
 * Mobile tip manager that creates IngameTipMobile instances under the RectTransform passed to
 * SetParent.
 */
using UnityEngine;
using Mobile;

public class IngameTipManagerMobile : IngameTipManager
{
	private RectTransform parentRectTransform;

	public void SetParent(RectTransform rt)
	{
		this.parentRectTransform = rt;
	}

	protected override IngameTip CreateTip(IngameTip.IngameTipType type, BaseUnit unit)
	{
		return IngameTipMobile.Create(type, unit, parentRectTransform);
	}
}
