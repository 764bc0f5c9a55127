/*
 * Base component for anything that drives one player's fungi, whether local input, AI, server or
 * remote client. Callers go through the Request methods, which check a precondition and then call
 * the matching Execute method. Each Execute stamps LastActionTicks with the session tick, which
 * also clears AFK, before acting on the bound fungi. A controller holds at most one fungi:
 * spawning fails while one exists or in the rendered frame it died, and FungiWillDestroy clears
 * the reference. A controller starts with InitNew, or with InitDeserialized followed by
 * FinalizeDeserialization, which hooks the fungi's destroy event and announces it.
 */
using UnityEngine;

using System.IO;
using System;

public abstract partial class FungiController : MonoBehaviour, ISerializableUnit
{
	/// <summary>
	/// Values run 1 to 7 in declaration order, so inserting or reordering members changes the
	/// numbers of later ones.
	/// </summary>
	public enum SerializedControllerType
	{
		ServerController = 1,
		ServerAIController,
		RemoteClientController,
		RemoteClientPlayerController,
		LocalInputController,
		LocalAIController,
		Capture
	}

	public abstract bool IsLocal { get; }
	public abstract SerializedControllerType ControllerType { get; }
	public abstract string ControllerTypeDesc { get; }

	public bool WebUI { get; protected set;}

	public Session session;

	int _lastActionTicks;
	/// <summary>
	/// Setting it marks the controller active again by clearing AFK.
	/// </summary>
	public int LastActionTicks 
	{ 
		get { return _lastActionTicks; } 
		set 
		{
			_lastActionTicks = value;
			AFK = false;
		}
	}
	public bool AFK { get; set; }

	public int BestScore { get; protected set; }
	public int LastSentBestScore { get; protected set; }

	public virtual void InitNew(string playerName, Color color, Session session, int key)
	{
		ControllerColor = color;
		this.session = session;
		Key = key;

		transform.SetParent(session.transform);

		// An empty or null name leaves PlayerName as it was.
		if (!string.IsNullOrEmpty(playerName))
		{
			PlayerName = playerName;
		}

		CreateFogAndBlobPool();
	}

	public virtual void InitDeserialized(BinaryReader reader, Session session)
	{
		// Set before Deserialize, which uses session.UnitManager to create the fungi.
		this.session = session;

		transform.SetParent(session.transform);

		Deserialize(reader);

		CreateFogAndBlobPool();
	}

	protected virtual void CreateFogAndBlobPool()
	{
		// The default is the shared no-fog instance; subclasses that need their own fog override
		// this.
		Fog = global::Fog.StaticNoFog;
	}

	public Fog Fog { get; protected set; }

	public Fungi Fungi { get { return fungi; } }
	public int Key { get; set; }

	protected Fungi fungi;

	int dieFrame = -1;

	public Action<FungiController> WillDestroy;
	public Action<FungiController, Fungi> DidSpawnFungi;
	public Action<FungiController, Fungi> OnFungiWillDestroy;
	public Action<Powerup> OnPowerupEngaged;

	protected virtual void FungiWillDestroy(Fungi f)
	{
		// A destroy event from a fungi other than the bound one is logged and ignored, leaving the
		// current reference in place.
		if (f != fungi)
		{
			Debug.LogWarning("Destroying fungi is not the one bound to controller!");
			return;
		}
		OnFungiWillDestroy?.Invoke(this, f);
		// Recorded so ExecuteSpawnFungi refuses a respawn during the same rendered frame.
		dieFrame = Time.renderedFrameCount;
		fungi = null;
	}

	protected virtual void Start()
	{
	}

	public virtual Fungi RequestSpawnFungi(bool rewarded = false)
	{
		var worldPos = session.Terrain.RandomFungiSpawnPosition;
		var energy = rewarded ? session.Mods.RewardedSpawnEnergy : session.Mods.SpawnEnergy;

		// Two fresh keys are taken: one for the fungi and one for its first node.
		var fungiKey = session.UnitManager.NewKey;
		var nodeKey = session.UnitManager.NewKey;

		return ExecuteSpawnFungi(worldPos, energy, ControllerColor, fungiKey, nodeKey);
	}

	public virtual Fungi RequestSpawnFungiZeroZero()
	{
		var worldPos = Vector2.zero;

		// overide
		var energy = GameConstants.ZeroZeroHackEnergy;

		var fungiKey = session.UnitManager.NewKey;
		var nodeKey = session.UnitManager.NewKey;

		return ExecuteSpawnFungi(worldPos, energy, ControllerColor, fungiKey, nodeKey);
	}

	public virtual Fungi ExecuteSpawnFungi(Vector2 worldPos, int energy, Color color, int fungiKey, int nodeKey)
	{
		// Returns null without spawning when the fungi died this rendered frame or one is still
		// bound.
		if (Time.renderedFrameCount == dieFrame)
		{
			Debug.LogError("Cant spwan a new fungi in the same frame as the kill");
			return null;
		}
		if (fungi != null)
		{
			return null;
		}
		LastActionTicks = session.Ticks;

		fungi = session.UnitManager.InstantiateFungi(fungiKey);
		fungi.InitNew(worldPos, energy, color, session.UnitManager, this, nodeKey);

		// This subscription lets the controller clear its reference when the fungi is destroyed;
		// FinalizeDeserialization adds the same handler for restored fungi.
		fungi.WillDestroy += FungiWillDestroy;

		DidSpawnFungi?.Invoke(this, fungi);

		return fungi;
	}

	public virtual void OnAfterSpawn(RemoteSpawnOptions options)
	{
		if (options.EngagedPowerupKey >= 0)
		{
			// With a Merge spawn the powerup is bound to the target node, and otherwise to the
			// newly created node. A powerup or node that is gone engages nothing.
			var engagedPowerInstance = session.UnitManager.EngagePowerup(options.EngagedPowerupKey, 
						options.SpawnType == SpawnOptions.SpawnTypes.Merge ? options.TargetKey : options.NewNodeKey);
			if (engagedPowerInstance != null)
				OnPowerupEngaged?.Invoke(engagedPowerInstance);
		}
	}

	public virtual bool ExecuteSpawnOptions(RemoteSpawnOptions options)
	{
		// Returns false for null options or no fungi; otherwise the result is true unless the
		// fungi marks its last spawn as failed.
		if (options == null || fungi == null) return false;

		LastActionTicks = session.Ticks;
		fungi.DoSpawnOptions(options);

		OnAfterSpawn(options);

		return !fungi.LastSpawnYieldedError;
	}

	public virtual bool RequestKill()
	{
		if (Fungi != null)
		{
			ExecuteKill();
			return true;
		}
		return false;
	}

	public void ExecuteKill()
	{
		if (fungi == null)
		{
			Debug.LogWarning("No fungi to kill!");
			return;
		}
		LastActionTicks = session.Ticks;
		fungi.Kill();
	}

	public virtual RemoteSpawnOptions RequestSpawnOptions(SpawnOptions options)
	{
		if (options == null || fungi == null) return null;

		return fungi.DoSpawnOptions(options);
	}

	public void ExecuteInvertAxon(Axon axon)
	{
		if (axon.CanInvert)
		{
			LastActionTicks = session.Ticks;
			fungi.InvertAxon(axon);
		}
	}

	public void ExecuteDetachAxon(Axon axon)
	{
		LastActionTicks = session.Ticks;
		fungi.DetachAxon(axon);
	}

	public bool ExecuteUpgradeNodeRange(Node node)
	{
		LastActionTicks = session.Ticks;
		return fungi.UpgradeNodeRange(node);
	}

	public bool ExecuteBurst(Node node, int startEnergy)
	{
		LastActionTicks = session.Ticks;
		return fungi.Burst(node, startEnergy);
	}

	public bool ExecuteAnchor(Node node, int energyBefore)
	{
		LastActionTicks = session.Ticks;
		return fungi.Anchor(node, energyBefore);
	}

	public bool ExecuteChangeColor(byte red, byte green, byte blue)
	{
		LastActionTicks = session.Ticks;
		ControllerColor = new Color32(red, green, blue, 255);
		if (fungi != null)
			fungi.Color = ControllerColor;

		OnColorChange?.Invoke(ControllerColor);

		return true;
	}

	public virtual bool RequestInvertAxon(Axon axon)
	{
		if (axon.CanInvert)
		{
			ExecuteInvertAxon(axon);
			return true;
		}
		return false;
	}

	public virtual bool RequestDetachAxon(Axon axon)
	{
		if (session.Mods.AllowDetach)
		{
			ExecuteDetachAxon(axon);
			return true;
		}
		return false;
	}

	public virtual bool RequestUpgradeNodeRange(Node node)
	{
		if (node.CanUpgradeRange)
		{
			ExecuteUpgradeNodeRange(node);
			return true;
		}
		return false;
	}

	public virtual bool RequestBurst(Node node)
	{
		if (node.CanBurst)
		{
			ExecuteBurst(node, node._pureEnergy);
			return true;
		}
		return false;
	}

	public virtual bool RequestAnchor(Node node)
	{
		if (node.CanAnchor)
		{
			ExecuteAnchor(node, node._pureEnergy);
			return true;
		}
		return false;
	}

	public virtual bool RequestChangeColor(byte red, byte green, byte blue)
	{
		ExecuteChangeColor(red, green, blue);
		return true;
	}

	/// <summary>
	/// Guards WillDestroy so it is raised at most once, even if OnDestroy runs again.
	/// </summary>
	bool IsDestroyed;
	protected virtual void OnDestroy()
	{
		if (fungi != null)
		{
			fungi.Kill();
			if (IsDestroyed)
			{
				Debug.LogWarning("Controller was already destroyed but fungi wasn't!");
			}
		}

		if (!IsDestroyed)
		{
			IsDestroyed = true;
			WillDestroy?.Invoke(this);
		}
	}



	public string PlayerName { get; protected set; }

	/// <summary>
	/// Field order must match Deserialize exactly: key, name, color, a fungi flag followed by the
	/// fungi key and data when set, then the two scores and the two AI values.
	/// </summary>
	public virtual void Serialize(BinaryWriter writer)
	{
		writer.Write(Key);
		writer.Write(PlayerName);
		Util.Serialization.WriteColor(ControllerColor, writer);
		writer.Write(fungi != null);
		if (fungi != null)
		{
			writer.Write(fungi.Key);
			fungi.Serialize(writer);
		}
		writer.Write(BestScore);
		writer.Write(LastSentBestScore);
		writer.Write(deserializedAiType);
		writer.Write(deserializedAiLevel01);
	}

	protected int deserializedAiType = 0;
	protected float deserializedAiLevel01 = 0;

	public virtual void Deserialize(BinaryReader reader)
	{
		Key = reader.ReadInt32();
		PlayerName = reader.ReadString();
		ControllerColor = Util.Serialization.ReadColor(reader);
		if (reader.ReadBoolean())
		{
			// The fungi is bound to this controller before its own data is read; its destroy
			// handler and the DidSpawnFungi event wait for FinalizeDeserialization.
			fungi = session.UnitManager.InstantiateFungi(reader.ReadInt32());
			fungi.BindToController(this);
			fungi.InitDeserialized(reader, session.UnitManager, this);
		}
		BestScore = reader.ReadInt32();
		LastSentBestScore = reader.ReadInt32();
		deserializedAiType = reader.ReadInt32();
		deserializedAiLevel01 =  reader.ReadSingle();
	}

	/// <summary>
	/// Must follow Deserialize; without it, a restored fungi's destruction would not clear the
	/// controller's reference.
	/// </summary>
	public void FinalizeDeserialization(UnitManager unitManager)
	{
		if (fungi != null)
		{
			fungi.FinalizeDeserialization(unitManager);
			fungi.WillDestroy += FungiWillDestroy;
			DidSpawnFungi?.Invoke(this, fungi);
		}
	}
}
