/*
 * Decides when in-game tips appear for the local player and creates them through the abstract
 * CreateTip, which the mobile and web subclasses implement. A static Create method builds a
 * GameObject, adds the subclass and calls Init, which subscribes to the input controller's spawn,
 * hover and destroy events; OnDestroy removes those subscriptions. Update manages the hovered
 * node's powerup tip every frame. The spawn and invert callbacks drive the leech, invert and
 * first-node tips, which appear only when basic tips are enabled. Each tip handle is kept in a
 * field so it can be destroyed and nulled when its condition ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public abstract class IngameTipManager : MonoBehaviour
{
	private FungiLocalInputController controller;
	private GameSessionWrapper container;
	private bool basicTips;
	private bool isDestroyed;
	private Node hoveredNode;
	private int currentPowerupKey;
	private IngameTip currentPuTip;
	private IngameTip nodeIsLeechedOnSpawnTip;
	private int nodeIsLeechedOnSpawnTipCount;
	private int invertTipCount;
	private float invertTipStartTime;
	private IngameTip firstNodeTip;
	private bool firstNodeTipDone;
	private IngameTip invertTip;
	private bool hasInverted;

	public static IngameTipManagerMobile CreateMobile(FungiLocalInputController controller, GameSessionWrapper container, RectTransform parentRectTransform, bool noBasicOverride = false)
	{
		var go = new GameObject("IngameTipManagerMobile");
		var tipManager = go.AddComponent<IngameTipManagerMobile>();
		// The parent is set before Init so that every tip this manager creates has a RectTransform
		// to attach to.
		tipManager.SetParent(parentRectTransform);
		tipManager.Init(controller, container, noBasicOverride);
		return tipManager;
	}

	public static IngameTipManagerWeb CreateWeb(FungiLocalInputController controller, GameSessionWrapper container, Action<JSBridge.OnIngameTipUpdateArgs> callback, bool noBasicOverride = false)
	{
		var go = new GameObject("IngameTipManagerWeb");
		var tipManager = go.AddComponent<IngameTipManagerWeb>();
		// The callback is in place before Init, so it is ready before the web manager sends any
		// tip update through it.
		tipManager.OnUpdate = callback;
		tipManager.Init(controller, container, noBasicOverride);
		return tipManager;
	}

	protected virtual void Init(FungiLocalInputController controller, GameSessionWrapper container, bool noBasicOverride)
	{
		this.controller = controller;
		this.container = container;
		this.controller.WillDestroy += OnControllerWillDestroy;
		this.controller.DidSpawnFungi += OnDidSpawnFungi;
		this.controller.OnSpawnEnd += OnSpawnEnd;
		this.controller.OnSpawnStart += OnSpawnStart;
		this.controller.OnOwnedNodeHoverStart_e += OnNodeHoverStart;
		this.controller.OnOwnedNodeHoverEnd_e += OnNodeHoverEnd;
		// noBasicOverride forces basic tips off; otherwise GameOptions decides. The flag gates the
		// leech, invert and first-node tips, but the powerup hover tip in Update ignores it.
		this.basicTips = noBasicOverride ? false : GameOptions.ShouldGiveBasicTips;
	}

	private void OnControllerWillDestroy(FungiController controller)
	{
		// Stops a second Destroy call if the controller event arrives after this object was
		// already destroyed.
		if (!isDestroyed)
			Destroy(gameObject);
	}

	protected virtual void OnDestroy()
	{
		if (controller != null)
		{
			controller.WillDestroy -= OnControllerWillDestroy;
			controller.DidSpawnFungi -= OnDidSpawnFungi;
			controller.OnSpawnEnd -= OnSpawnEnd;
			controller.OnSpawnStart -= OnSpawnStart;
			controller.OnOwnedNodeHoverStart_e -= OnNodeHoverStart;
			controller.OnOwnedNodeHoverEnd_e -= OnNodeHoverEnd;

			if (controller.Fungi != null)
			{
				// AxonDidInvert is subscribed per fungi in OnDidSpawnFungi, so it is removed from
				// the controller's current Fungi here.
				controller.Fungi.AxonDidInvert -= OnAxonInverted;
			}
		}

		isDestroyed = true;

		Debug.Log("TipManager destroyed");
	}

	protected abstract IngameTip CreateTip(IngameTip.IngameTipType type, BaseUnit unit);

	private void OnNodeHoverStart(Node node)
	{
		this.hoveredNode = node;
	}

	private void OnNodeHoverEnd(Node node)
	{
		this.hoveredNode = null;
	}

	protected virtual void Update()
	{
		// A powerup tip exists only while a live owned node is hovered; the pool check keeps a
		// node that is leaving the pool from holding its tip.
		if (hoveredNode != null && !hoveredNode.IsReturningToPoolOrInPool)
		{
			if (hoveredNode.IsHoldingPowerup)
			{
				// Comparing keys stops the tip being recreated every frame for the same powerup.
				// After DestroyOldPuTip resets the key to -1, any held powerup counts as new.
				if (currentPowerupKey != hoveredNode.HoldingPowerup.Key )
				{
					//Two of the same powerup types are not allowed. 
					//We check if the current node is also the same powerup type until the powerup type is lost to show the tips.
					if (container.HasEngagedPowerupType(hoveredNode.HoldingPowerupType) == false)
					{
						DestroyOldPuTip();
						currentPowerupKey = hoveredNode.HoldingPowerup.Key;
						currentPuTip = CreateTip(IngameTip.IngameTipType.Powerup, hoveredNode.HoldingPowerup);
					}
				}
			}
			else
			{
				DestroyOldPuTip();
			}
		}
		else if (currentPuTip != null)
		{
			// The hover has ended or the node has returned to the pool, so its tip is removed.
			DestroyOldPuTip();
		}
	}


	private void DestroyOldPuTip()
	{
		currentPowerupKey = -1;
		if (currentPuTip != null)
		{
			currentPuTip.Destroy();
			currentPuTip = null;
		}
	}

	private void OnSpawnStart(InputSpawnHandle spawnHandle)
	{
		if (basicTips == false)
			return;

		// The leech tip is shown at most three times. The return keeps the invert tip from also
		// being considered on the same spawn.
		if (nodeIsLeechedOnSpawnTipCount < 3 && spawnHandle.Origin.IsLeeched)
		{
			nodeIsLeechedOnSpawnTip = CreateTip(IngameTip.IngameTipType.Leech, spawnHandle.Origin);
			nodeIsLeechedOnSpawnTipCount++;
			return;
		}
		
		// The invert tip is shown at most once per manager, and never once the player has inverted
		// an axon.
		if (hasInverted == false && invertTipCount < 1 && invertTip == null)
		{
			if (spawnHandle.Origin.Axons.Count > 0 && spawnHandle.UsesPowerup == false)
			{
				for (int i = 0; i < spawnHandle.Origin.Axons.Count; i++)
				{
					// Looks for an axon that points into the origin from a node that is not
					// leeching. The tip is placed on that source node, and its start time is taken
					// from real time so timeScale does not affect the timeout.
					if (spawnHandle.Origin.Axons[i].To == spawnHandle.Origin && spawnHandle.Origin.Axons[i].From.IsLeeching == false)
					{
						invertTipCount++;
						invertTip = CreateTip(IngameTip.IngameTipType.Invert, spawnHandle.Origin.Axons[i].From);
						invertTipStartTime = Time.realtimeSinceStartup;
						return;
					}
				}
			}
		}
	}

	private void OnSpawnEnd(InputSpawnHandle spawnHandle)
	{
		if (basicTips == false)
			return;

		if (controller == null)
			return;
		if (controller.Fungi == null)
			return;



		if (spawnHandle != null)
		{
			if(firstNodeTip != null)
			{
				if (spawnHandle.Invalid) //Missed calculating placement path
				{
					//Don't say anything if we're leeched
					if (nodeIsLeechedOnSpawnTip == null)
					{
						firstNodeTip.UpdateText("Drop anywhere within the circle");
					}
				}
				else if(spawnHandle.FinishMethod == SpawnOptions.SpawnTypes.New)
				{
					// A spawn that finishes as New ends the first-node tip, and firstNodeTipDone
					// keeps it from being scheduled again.
					firstNodeTip.Destroy();
					firstNodeTip = null;
					firstNodeTipDone = true;
				}
			}
		}

		if (nodeIsLeechedOnSpawnTip != null)
		{
			// The leech tip lasts only for the spawn gesture that started it.
			nodeIsLeechedOnSpawnTip.Destroy();
			nodeIsLeechedOnSpawnTip = null;
		}

		//Destroy invertTipMaybe
		//Stop the tip after if it hasn't been inverted within 3 seconds
		if (invertTip != null)
		{
			// The check runs only when a spawn ends, so the tip can stay visible past three
			// seconds until the next spawn finishes.
			if (Time.realtimeSinceStartup - invertTipStartTime > 3)
			{
				invertTip.Destroy();
				invertTip = null;
			}
		}
	}

	private void OnDidSpawnFungi(FungiController controller, Fungi fungi)
	{
		if (basicTips == false)
			return;

		if (firstNodeTipDone == false)
		{
			// Until a spawn has finished as New, every spawned fungi schedules a delayed
			// first-node tip.
			StartCoroutine(CreateFirstTipAfter(fungi));
		}

		fungi.AxonDidInvert += OnAxonInverted;
	}

	IEnumerator CreateFirstTipAfter(Fungi fungi)
	{
		//I don't want the tips to come on a distracting instant
		yield return new WaitForSeconds(1);

		if (fungi == null) //The fungi died before the waiting period (may happen sometimes in autopilot)
			yield break;

		// The tip attaches to the fungi's largest node; if there is none, no tip is created.
		Node node = fungi.GetLargestNode();
		if (node == null)
			yield break;

		firstNodeTip = CreateTip(IngameTip.IngameTipType.FirstNode, node);
	}

	private void OnAxonInverted(Axon axon)
	{
		if (basicTips == false)
			return;

		// Blocks future invert tips in OnSpawnStart and removes a visible one at once.
		hasInverted = true;
		if (invertTip != null)
		{
			invertTip.Destroy();
			invertTip = null;
		}
	}
}
