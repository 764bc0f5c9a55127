/*
 * Web tip manager that keeps a list of live IngameTipWeb tips and sends their positions, texts and
 * visibility as parallel arrays through OnUpdate. Tip changes only set a flag, which Update
 * flushes at most once per frame. A destroyed tip is removed from the list and reported
 * immediately.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class IngameTipManagerWeb : IngameTipManager
{
	public Action<JSBridge.OnIngameTipUpdateArgs> OnUpdate;
	private List<IngameTipWeb> tips = new List<IngameTipWeb>();
	private bool aTipHasChanged;

	protected override void Init(FungiLocalInputController controller, GameSessionWrapper container, bool noBasicOverride)
	{
		base.Init(controller, container, noBasicOverride);
		// Forces one full update three seconds after Init, even if no tip has changed.
		StartCoroutine(SendUpdateAfter());
	}

	System.Collections.IEnumerator SendUpdateAfter()
	{
		yield return new WaitForSeconds(3);
		aTipHasChanged = true;
	}

	protected override IngameTip CreateTip(IngameTip.IngameTipType type, BaseUnit unit)
	{
		var tip = IngameTipWeb.Create(type, unit, OnTipChange);
		tip.OnDestroyed = OnTipDestroy;
		// The list decides which tips are sent. OnTipDestroy removes each tip from it when the tip
		// returns to the pool.
		tips.Add(tip);
		return tip;
	}

	private void OnViewportChange()
	{
		if (tips.Count > 0)
		{
			SendAllTipsMessage();
		}
	}

	private void OnTipChange()
	{
		this.aTipHasChanged = true;
	}

	private void OnTipDestroy(IngameTipWeb tip)
	{
		tips.Remove(tip);
		SendAllTipsMessage();
	}

	protected override void Update()
	{
		base.Update();

		if (aTipHasChanged)
		{
			SendAllTipsMessage();
			// The flag is cleared after sending, so a change in a later frame triggers a new send.
			aTipHasChanged = false;
		}
	}

	private void SendAllTipsMessage()
	{
		var args = new JSBridge.OnIngameTipUpdateArgs()
		{
			Count = tips.Count,
			X = new float[tips.Count],
			Y = new float[tips.Count],
			Description = new string[tips.Count],
			Visible = new int[tips.Count]
		};

		for (var i = 0; i < tips.Count; i++)
		{
			// Index i in every array describes the same tip. Visible is sent as 1 or 0.
			args.X[i] = tips[i].currentX01;
			args.Y[i] = tips[i].currentY01;
			args.Visible[i] = tips[i].CurrentVisible ? 1 : 0;
			args.Description[i] = tips[i].CurrentText;
		}

		OnUpdate?.Invoke(args);
	}
}
