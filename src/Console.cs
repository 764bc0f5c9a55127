/*
 * Turns typed text commands into actions and a reply string. Command hands the text to _command,
 * which splits off the argument at the first space and dispatches to a handler, then optionally
 * echoes the result through the static OnConsoleMessage callback. Handlers read or change
 * GameOptions settings, the Unity frame rate, session state, or the first local input controller
 * found in the session's controller table. An empty reply marks an unknown or refused command. The
 * cheat flag, set true by the constructor, gates the fog and zerozero commands and the fog lines
 * in the help text, and subclasses can change the prefix, dispatch, echo and help through the
 * virtual members.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UI;

public class Console
{
	/// <summary>
	/// Static, so every console instance reports to the same listener; with no listener, Echo's
	/// message is dropped.
	/// </summary>
	public static Action<string> OnConsoleMessage;

	protected Session session;
	/// <summary>
	/// When false, _command falls through for fog, nofog and zerozero, giving the empty reply that
	/// Echo shows as an invalid command.
	/// </summary>
	protected bool cheat;

	/// <summary>
	/// Held between calls so the debug command can destroy the menu it created earlier.
	/// </summary>
	SimpleDebugMenu debugMenu;

	public Console(Session session)
	{
		this.session = session;
		this.cheat = true;
	}

	/// <summary>
	/// Prepended to each echoed line; subclasses may override it.
	/// </summary>
	protected virtual string Prefix 
	{
		get 
		{
			return "/";
		}
	}

	/// <summary>
	/// Returns the handler's reply whether or not it is echoed, so callers can pass echo false and
	/// show the text themselves.
	/// </summary>
	public string Command(string cmd, bool echo=true)
	{
		var response = _command(cmd);
		if (echo) 
		{
			// The full original text, argument included, is echoed, because _command only
			// reassigns its own copy of the parameter.
			Echo(cmd, response);
		}
		return response;
	}

	protected virtual string _command(string cmd)
	{
		string argument = string.Empty;
		// Only the first space splits: "blob box" gives command "blob" and argument "box", while
		// "vsync 1 2" gives argument "1 2", which then fails to parse. A space at index 0 is not
		// treated as a split, so " ?" is matched whole and finds no command.
		var argIndex = cmd.IndexOf(' ');
		if (argIndex > 0) 
		{
			argument = cmd.Substring(argIndex+1);
			cmd = cmd.Substring(0, argIndex);
		}

		// Query forms ending in "?" pass either an empty string or "?" to the handler, and the
		// pairing matters. Glass, TargetFrameRate and the other switch-or-parse handlers accept
		// only "?" as a query, while the downsampling, border, upsampling, cut precision and vsync
		// handlers treat both alike.
		switch (cmd) 
		{
		case "?":
			return ListCommands();
		case "fog":
			if (cheat) {
				return Fog();
			}
			break;
		case "nofog":
			if (cheat) {
				return NoFog();
			}
			break;
		case "controllers?":
			return Controllers();
		case "units?":
			return Units();
		case "energy?":
			return Energy();
        case "bounds?":
            return Bounds();
        case "area?":
            return TerrainArea();
        case "blob":
			return Blob(argument);
		case "blob?":
			return Blob(string.Empty);
		case "spawnrangedownsampling":
			return SpawnRangeDownSampling(argument);
		case "spawnrangedownsampling?":
			return SpawnRangeDownSampling(string.Empty);
		case "spawnrangeborder":
			return SpawnRangeBorder(argument);
		case "spawnrangeborder?":
			return SpawnRangeBorder("?");
		case "mapupsampling":
			return MapUpsampling(argument);
		case "mapupsampling?":
			return MapUpsampling(string.Empty);
		case "fogdownsampling":
			return FogDownSampling(argument);
		case "fogdownsampling?":
			return FogDownSampling(string.Empty);
		case "glass":
			return Glass(argument);
		case "glass?":
			return Glass("?");
		case "spawnrangecutprecision":
			return SpawnRangeCutPrecision(argument);
		case "spawnrangecutprecision?":
			return SpawnRangeCutPrecision(string.Empty);
		case "vsync":
			return VSync(argument);
		case "vsync?":
			return VSync(string.Empty);
		case "targetframerate":
			return TargetFrameRate(argument);
		case "targetframerate?":
			return TargetFrameRate("?");
		case "zoomsens":
			return ZoomSens(argument);
		case "zoomsens?":
			return ZoomSens("?");
		case "invertzoom":
			return InvertZoom(argument);
		case "invertzoom?":
			return InvertZoom("?");
		case "magnifier":
			return Magnifier(argument);
		case "magnifier?":
			return Magnifier("?");
		case "scrollsens":
			return ScrollSens(argument);
		case "scrollsens?":
			return ScrollSens("?");
		case "kill":
			return Kill();
		case "zerozero":
			if (cheat) {
				return ZeroZero();
			}
			break;
		case "spawn":
			return Spawn();
		case "modpresetdir?":
			return ModPresetDir();
		case "debug":
			return Debug();
		case "block":
			return Block(argument);
		case "temptargetfps":
			return TempTargetFps(argument);
		case "temptargetfps?":
			return TempTargetFps("?");
		case "quality":
			return Quality(argument);
		case "quality?":
			return Quality("?");
		case "blobsurface":
			return BlobSurface(argument);
		case "blobsurface?":
			return BlobSurface("?");
		case "blobsurfacedownsampling":
			return BlobSurfaceDownSampling(argument);
		case "blobsurfacedownsampling?":
			return BlobSurfaceDownSampling("?");
		case "terraindownsampling":
			return TerrainDownSampling(argument);
		case "terraindownsampling?":
			return TerrainDownSampling("?");
		case "zoomcapture":
			return ZoomCapture(argument);
		}

		// Reached for unknown commands and for cheat commands while cheat is off; Echo reports the
		// empty reply as invalid.
		return string.Empty;
	}

	protected virtual void Echo(string cmd, string response)
	{
		// Any handler that returns an empty string, such as ModPresetDir with an empty directory,
		// is also reported as invalid. For example, "vsync 1" echoes "/vsync 1: VSync count set to
		// 1".
		if (string.IsNullOrEmpty(response))
		{
			OnConsoleMessage?.Invoke(Prefix + cmd + ": Invalid command!");
		}
		else
		{
			OnConsoleMessage?.Invoke(Prefix + cmd + ": " + response);
		}
	}

	/// <summary>
	/// The fog and nofog lines appear only while cheat is set, matching the gating in _command.
	/// </summary>
	protected virtual string ListCommands()
	{
		return 
			"\nAvailable commands:\n" + 
			"controllers? - List controllers\n" + 
			"kill spawn\n" + 
			"units? - List unit count\n" + 
			"energy? - List energy amount\n" +
            "bounds? - Get terrain bounds\n" +
            "area? - Get approx. terrain area\n" +
            "blob [vis] - Blob debugging\n" + 
			"spawnrangedownsampling[?] [1-16] - Spawnrange downsampling\n" + 
			"spawnrangecutprecision[?] [0.1-10] - Terrain cutoff precision\n" +
			"spawnrangeborder[?] [0-128] - Sawnrange border\n" + 
			"mapupsampling? [1-8] - Terrain cutoff map upsampling\n" +
			"fogdownsampling? [1-16] - Fog downsampling\n" + 
			"glass [true,false,?] - Render glass effect\n" + 
			"modpresetdir? - Get preset directory\n" + 
			"vsync [0-2] - Set vsync count, 0 is off\n" + 
			"targetframerate [fps, ?] - Set target framerate\n" + 
			"mouseedgescroll [true, false, ?] - Disable/enable mouse edge scrolling\n" + 
			"zoomsens [float, ?] - Adjust zoom sensitivity\n" + 
			"invertzoom [true,false, ?] - Invert zoom direction\n" +
			"magnifier [true,false, ?] - Enable/disable magnifier\n" + 
			"scrollsens [float, ?] - Adjust scroll sensitivity\ndebug - Toggle debug\n" +
			"block - [true,false]\n" +
			"temptargetfps - [fps, ?] - Adjust target FPS (-1 is free)\n" +
			"quality - [hq,lq] Override settings with quality preset\n" +
			"blobsurface - [true, false, ?] - Set blob surface\n" + 
			"blobsurfacedownsampling - [1-16 - Set blob surface downsampling\n" + 
			"terraindownsampling - [1-16 - Set terrain surface downsampling\n" +
			( cheat ? "nofog - Disable fog\n" : "") + 
			( cheat ? "fog - Enable fog\n" : "");
	}

	string Kill()
	{
		// Acts on the first FungiLocalInputController in the table; the reply depends only on
		// finding one, since the RequestKill result is not used.
		foreach(var ctrl in session.Controllers.Values)
		{
			var local = ctrl as FungiLocalInputController;
			if (local!=null) 
			{
				local.RequestKill();
				return "Killed!";
			}
		}
		return "Not Killed!";
	}

	public string ZeroZero()
	{
		// The loop keeps going after a match, so with several local controllers the last one found
		// is used.
		FungiLocalInputController local = null;
		foreach(var ctrl in session.Controllers.Values)
		{
			if (ctrl as FungiLocalInputController != null) 
			{
				local = ctrl as FungiLocalInputController;
			}

		}

		// Refuses when there is no local controller or it still has a live fungi, since a
		// controller holds one fungi at a time.
		if (local == null || local.Fungi != null)
		{
			return "Kill first";
		}

		local.RequestSpawnFungiZeroZero();

		return "0,0";
	}

	string Spawn()
	{
		// Like Kill, this uses the first local controller found.
		foreach(var ctrl in session.Controllers.Values)
		{
			var local = ctrl as FungiLocalInputController;
			if (local!=null) 
			{
				local.RequestSpawnFungi();
				return "Spawned!";
			}
		}
		return "Not Spawned!";
	}

	string Quality(string arg)
	{
		// Both the short and long names select a preset; anything else, including an empty
		// argument, is rejected.
		switch (arg)
		{
		case "hq":
		case "high":
			GameOptions.AdjustQuality(true);
			return "Quality set to high";
		case "low":
		case "lq":
			GameOptions.AdjustQuality(false);
			return "Quality set to low";
		case "?":
			return "Quality is " + GameOptions.CurrentQuality;
		}

		return "Invalid argument!";
	}

	string ZoomCapture(string arg)
	{
		return "Only on standalone build";
	}

	string TempTargetFps(string arg)
	{
		int fps;
		// Writes Application.targetFrameRate directly, unlike TargetFrameRate, which goes through
		// GameOptions. The integer parse is tried before the "?" check.
		if (int.TryParse(arg, out fps))
		{
			Application.targetFrameRate = fps;
			return "Target FPS set to "+fps;
		}
		if (arg == "?")
		{
			return "Target Fps: " + Application.targetFrameRate;
		}

		return "Invalid argument!";
	}

	string Fog()
	{
		// Only the first local controller's fog is changed; the reply is the same even if no local
		// controller exists.
		foreach(var ctrl in session.Controllers.Values)
		{
			if (ctrl as FungiLocalInputController != null) 
			{
				ctrl.Fog.NoFogHack = false;
				break;
			}
		}
		return "Fog enabled";
	}

	string NoFog()
	{
		foreach(var ctrl in session.Controllers.Values)
		{
			if (ctrl as FungiLocalInputController != null) 
			{
				ctrl.Fog.NoFogHack = true;
				break;
			}
		}
		return "Fog disabled";
	}

	string Units()
	{
		return "\n" + 
			session.UnitManager.AllFungi.Count + " fungi, " + 
			session.UnitManager.AllNodes.Count + " nodes, " + 
			session.UnitManager.AllAxons.Count + " axons, " + 
			session.UnitManager.AllFood.Count + " food\n" +
			session.UnitManager.AllUnits.Count + " total";
	}

	string Block(string arg)
	{
		switch (arg)
		{
		case "true":
			session.SetBlock(true);
			return "Session blocked";
		case "false":
			session.SetBlock(false);
			return "Session unblocked";
		default:
			return "Invalid argument!";
		}
	}

	string Energy()
	{
		var energyInFood = session.UnitManager.CalculateFoodEnergy();
		var energyTotal = session.UnitManager.CalculateTotalEnergy();
		// Node energy is not measured; it is the remainder. For example, a total of 500 with 120
		// in food reports 380 in nodes.
		var energyInNodes = energyTotal - energyInFood;
		return "\n" + 
			energyInFood + " in food, " + 
			energyInNodes + " in nodes, " + 
			energyTotal + " total";
	}

    string Bounds()
    {
        return session.Terrain.UpperLeft + " - " + session.Terrain.BottomRight;
    }

    string TerrainArea()
    {
        return "Approx: " + session.Terrain.TerrainData.GetArea() +
            " in " + TerrainData.TerrainSteps +
            " terrain nodes, radius: " + session.Terrain.TerrainData.CurrentRadius;
    }


	string Controllers()
	{
		var sb = new StringBuilder();
		foreach(var pair in session.Controllers)
		{
			sb.AppendLine(pair.Value.Key + " - " + pair.Value.PlayerName + " (" + pair.Value.ControllerTypeDesc + ")");
		}
		return "Controllers:\n" + sb.ToString() + "\n" + 
			session.Controllers.Count + " controllers total";
	}

	string Blob(string argument)
	{
		// Checked first, so every branch needs a blob pool, including "count", which reads
		// UnitManager instead.
		if (session.BlobPool == null) return "No blobpool";

		switch (argument)
		{
		case "box":
			// Toggles a static flag, so it affects blob display globally, and reports the new
			// state.
			BlobManager.ShowBoxes = !BlobManager.ShowBoxes;
			return "box: " + BlobManager.ShowBoxes;
		case "vis":
			return session.BlobPool.VisibleCount + " blobs visible";
		case "count":
			return session.UnitManager.Buckets.Count + " blob buckets total";
		// Any other argument, including the empty string from "blob?", gives the overall summary.
		default:
			return session.BlobPool.Count + " blobs, " + session.BlobPool.VisibleCount + " visible";
		}
	}

	string Glass(string argument)
	{
		switch (argument)
		{
		case "true":
			GameOptions.Glass = true;
			return "Glass effect enabled";
		case "false":
			GameOptions.Glass = false;
			return "Glass effect disabled";
		case "?":
			return "Glass effect: " + GameOptions.Glass;
		default:
			return "Invalid argument!";
		}
	}

	string BlobSurface(string argument)
	{
		switch (argument)
		{
		case "true":
			GameOptions.UseBlobSurface = true;
			return "Blob surface enabled";
		case "false":
			GameOptions.UseBlobSurface = false;
			return "Blob surface disabled";
		case "?":
			return "Blob surface: " + GameOptions.UseBlobSurface;
		default:
			return "Invalid argument!";
		}
	}

	string BlobSurfaceDownSampling(string argument)
	{
		// Empty text and "?" are both queries; only other text is parsed.
		if (string.IsNullOrEmpty(argument) || argument == "?")
		{
			return "Blobsurface downsampling: " + GameOptions.BlobSurfaceDownSampling;
		}

		int value;
		if (int.TryParse(argument, out value))
		{
			// Out-of-range integers are clamped rather than rejected: "20" stores 16 and "0"
			// stores 1. Text that is not an integer, such as "2.5", stores nothing.
			value = Mathf.Clamp(value, 1, 16);
			GameOptions.BlobSurfaceDownSampling = value;
			return "Blobsurface downsampling set to " + value;
		}

		return "Blobsurface downsampling value needs to be an integer between 1 and 16";
	}

	string TargetFrameRate(string argument)
	{
		int value;
		// No range check is made here; any parsed integer is stored.
		if (int.TryParse(argument, out value))
		{
			GameOptions.TargetFrameRate = value;
			return "Target FrameRate set to " + value;
		}
		if (argument == "?")
		{
			return "Target FrameRate: " + GameOptions.TargetFrameRate;
		}

		return "Invalid argument!";
	}

	string ScrollSens(string argument)
	{
		float value;
		// float.TryParse uses the current culture, so the decimal separator it expects depends on
		// the system locale.
		if (float.TryParse(argument, out value))
		{
			GameOptions.DesktopScrollSensitivity = value;
			return "Scroll sensitivity set to " + value;
		}
		if (argument == "?")
		{
			return "Scroll sensitivity: " + GameOptions.DesktopScrollSensitivity;
		}

		return "Invalid argument!";
	}

	string ZoomSens(string argument)
	{
		float value;
		if (float.TryParse(argument, out value))
		{
			GameOptions.DesktopZoomSensitivity = value;
			return "Zoom sensitivity set to " + value;
		}
		if (argument == "?")
		{
			return "Zoom sensitivity: " + GameOptions.DesktopZoomSensitivity;
		}

		return "Invalid argument!";
	}

	string InvertZoom(string argument)
	{
		switch (argument)
		{
		// "1" and "0" are accepted as aliases for true and false.
		case "1":
		case "true":
			GameOptions.DesktopInvertZoom = true;
			return "Zoom invert enabled";
		case "0":
		case "false":
			GameOptions.DesktopInvertZoom = false;
			return "Zoom invert disabled";
		case "?":
			return "Zoom invert: " + GameOptions.DesktopInvertZoom;
		default:
			return "Invalid argument!";
		}
	}

	string Magnifier(string argument)
	{
		switch (argument)
		{
		case "1":
		case "true":
			GameOptions.Magnifier = true;
			return "Magnifier enabled";
		case "0":
		case "false":
			GameOptions.Magnifier = false;
			return "Magnifier disabled";
		case "?":
			return "Magnifier: " + GameOptions.Magnifier;
		default:
			return "Invalid argument!";
		}
	}

	string SpawnRangeDownSampling(string argument)
	{
		if (string.IsNullOrEmpty(argument) || argument == "?")
		{
			return "SpawnRange downsampling: " + GameOptions.SpawnRangeDownSampling;
		}

		int value;
		if (int.TryParse(argument, out value))
		{
			value = Mathf.Clamp(value, 1, 16);
			GameOptions.SpawnRangeDownSampling = value;
			return "Spawnrange downsampling set to " + value;
		}

		return "SpawnRange downsampling value needs to be an integer between 1 and 16";
	}

	string SpawnRangeBorder(string argument)
	{
		if (string.IsNullOrEmpty(argument) || argument == "?")
		{
			return "SpawnRange border: " + GameOptions.SpawnRangeBorder;
		}

		int value;
		if (int.TryParse(argument, out value))
		{
			// Clamped to 0-128, so a zero border is allowed, unlike the downsampling factors,
			// which start at 1.
			value = Mathf.Clamp(value, 0, 128);
			GameOptions.SpawnRangeBorder = value;
			return "Spawnrange border set to " + value;
		}

		return "SpawnRange border value needs to be an integer between 0 and 128";
	}

	string FogDownSampling(string argument)
	{
		if (string.IsNullOrEmpty(argument) || argument == "?")
		{
			return "Fog downsampling: " + GameOptions.FogDownSampling;
		}

		int value;
		if (int.TryParse(argument, out value))
		{
			// Clamped to 1-64: "100" stores 64.
			value = Mathf.Clamp(value, 1, 64);
			GameOptions.FogDownSampling = value;
			return "Fog downsampling set to " + value + " game needs restart for changes to take effect";
		}

		return "Fog downsampling value needs to be an integer between 1 and 16";
	}

	string TerrainDownSampling(string argument)
	{
		if (string.IsNullOrEmpty(argument) || argument == "?")
		{
			return "Terrain downsampling: " + GameOptions.TerrainDownSampling;
		}

		int value;
		if (int.TryParse(argument, out value))
		{
			value = Mathf.Clamp(value, 1, 64);
			GameOptions.TerrainDownSampling = value;
			return "Terrain downsampling set to " + value;
		}

		return "Terrain downsampling value needs to be an integer between 1 and 16";
	}

	string MapUpsampling(string argument)
	{
		if (string.IsNullOrEmpty(argument) || argument == "?")
		{
			return "Map upsampling: " + GameOptions.MapUpsampling;
		}

		int value;
		if (int.TryParse(argument, out value))
		{
			value = Mathf.Clamp(value, 1, 8);
			GameOptions.MapUpsampling = value;
			return "Map upsampling set to " + value + " game needs restart for changes to take effect";
		}

		return "Map upsampling value needs to be an integer between 1 and 8";
	}

	string SpawnRangeCutPrecision(string argument)
	{
		if (string.IsNullOrEmpty(argument) || argument == "?")
		{
			return "SpawnRange cutprecision: " + GameOptions.SpawnRangeCutPrecision;
		}

		// Parsed as an integer, so fractional input like "0.5" stores nothing; integers are
		// clamped to 0-100.
		int value;
		if (int.TryParse(argument, out value))
		{
			value = Mathf.Clamp(value, 0, 100);
			GameOptions.SpawnRangeCutPrecision = value;
			return "Spawnrange cut precision set to " + value + " game needs restart for changes to take effect";
		}

		return "SpawnRange cut precision value needs to be an integer in range 0-100";
	}

	string VSync(string argument)
	{
		if (string.IsNullOrEmpty(argument) || argument == "?")
		{
			return "VSync count: " + GameOptions.VSyncCount;
		}

		int value;
		if (int.TryParse(argument, out value))
		{
			// Clamped to 0-2: "5" stores 2.
			value = Mathf.Clamp(value, 0, 2);
			GameOptions.VSyncCount = value;
			return "VSync count set to " + value;
		}

		return "VSync count needs to be an integer in range 0-2";
	}

	string DefaultGameSettings()
	{
		GameOptions.SetAllDefault();
		return "Settings set to default, game needs restart for some changes to take effect";
	}

	string ModPresetDir()
	{
		return ModPresetManager.CustomPresetDirectory;
	}

	string Debug()
	{
		// When a menu reference is held it is destroyed; otherwise a new menu is created for the
		// session and kept in debugMenu.
		if (debugMenu != null)
		{
			debugMenu.Destroy();
			return "Debug off";
		}
		debugMenu = SimpleDebugMenu.Create(session);

		return "Debug on";
	}
}
