/*
 * Writes every global log message to a text file named with a timestamp, and can record a Unity
 * profiler capture on request. Create builds one instance, and Awake keeps only one Instance alive
 * across scene loads. Init then picks the directory, creates it and the log file, and subscribes
 * to FungiLogger.OnGlobalLog only if both succeed. Each message is appended with a UTC time and
 * level prefix, opening and closing the file for each write. StartProfiling runs a coroutine that
 * enables binary profiler logging for a set duration and renames the capture afterwards.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;
using Util;

public class LogToFile : MonoBehaviour
{
	public static LogToFile Instance { get; private set; }
	public bool HasError { get; private set; }

	public string FungiLogFilePath { get; private set; }
	public string ProfilerLogFilePath { get; private set; }

	/// <summary>
	/// Init overwrites this default with the value passed to Create.
	/// </summary>
	private bool IsWindowsGameLiftServer = true;
	private string DirSuffix;

	public string LogDirectory
	{
		get
		{
			// With the flag set, logs go under the working directory in "fungilog" plus the
			// suffix; otherwise they go to persistentDataPath/logs and the suffix is ignored.
			return IsWindowsGameLiftServer ? Path.Combine(RootDirectory, "fungilog" + DirSuffix) : Path.Combine(Application.persistentDataPath, "logs");
		}
	}

	public string RootDirectory
	{
		get
		{
			return Path.GetFullPath(".");
		}
	}

	string CreateFungiLogFilename()
    {
		// Each Init names a new file from the current UTC time.
		return $"{Misc.FilenameCompatibleTimestring(DateTime.UtcNow)}.txt";
    }

	public static LogToFile Create(string dirSuffix, bool gameLiftServer)
	{
		// A second call returns null, so callers must check the result.
		if (LogToFile.Instance != null)
		{
			Debug.LogWarning("LogToFile already created!");
			return null;
		}

		var go = new GameObject("LogToFile");
		var logger = go.AddComponent<LogToFile>();
		logger.Init(dirSuffix, gameLiftServer);
		return logger;
	}

	void Awake()
	{
		// Awake runs inside AddComponent before Init, so Instance is already set by the time Init
		// runs.
		if (LogToFile.Instance != null)
		{
			Destroy(gameObject);
			return;
		}

		DontDestroyOnLoad(gameObject);
		Instance = this;
	}

	void OnDestroy()
	{
		// Safe to run even if Init never subscribed, because removing an absent handler has no
		// effect.
		FungiLogger.OnGlobalLog -= OnGlobalLog;
		// A duplicate destroyed in Awake leaves the first one as Instance.
		if (Instance == this)
			Instance = null;
	}

	void Init(string dirSuffix, bool isGameliftServer)
	{
		this.DirSuffix = dirSuffix;
		this.IsWindowsGameLiftServer = isGameliftServer;
		
		//Create log destination directory if not exist
		try
		{
			if (Directory.Exists(LogDirectory) == false)
			{
				Directory.CreateDirectory(LogDirectory);
			}
		}
		catch (Exception ex)
		{
			Debug.LogWarning($"Error in creating log directory: {ex.Message}");
			// Returning here skips the subscription, so nothing is written to file after this
			// failure.
			HasError = true;
			return;
		}

		if (IsWindowsGameLiftServer)
        {
			// A separate "logs" directory under the root is created only in the flag mode. A
			// failure there only logs a warning.
			var gameLiftLogPath = Path.Combine(RootDirectory, "logs");
			if (Directory.Exists(gameLiftLogPath) == false)
			{
				// Ignore any directory creation errors
				try
				{
					Directory.CreateDirectory(gameLiftLogPath);
				}
				catch (Exception ex)
				{
					Debug.LogWarning($"Couldn't create gamelift log path: {ex.Message}");
				}
			}
		}

		// Create fungi log file if it doesn't exist
		FungiLogFilePath = Path.Combine(LogDirectory, CreateFungiLogFilename());
		
		if (File.Exists(FungiLogFilePath) == false)
		{
			try
			{
				// Disposing releases the handle at once, so later AppendText calls can open the
				// file.
				File.Create(FungiLogFilePath).Dispose();
			}
			catch (Exception ex)
			{
				Debug.LogWarning($"Error in creating fungi log file: {ex.Message}");
				HasError = true;
				return;
			}
		}

		Debug.Log($"LogToFile path: {FungiLogFilePath}");

		FungiLogger.OnGlobalLog += OnGlobalLog;
	}

	void OnGlobalLog(string msg, FungiLogger.LogType logType)
	{
		// The UTC time is formatted for the current culture; an error message, for example,
		// becomes "<time> ERROR: msg".
		var logPrefix = DateTime.UtcNow.ToLongTimeString();

		switch (logType)
		{
			case FungiLogger.LogType.Error:
				logPrefix += " ERROR: ";
				break;
			case FungiLogger.LogType.Warning:
				logPrefix += " WARNING: ";
				break;
			case FungiLogger.LogType.Recovery:
				logPrefix += " RECOVERY: ";
				break;
			default:
				logPrefix += ": ";
				break;
		}

		using (StreamWriter sw = File.AppendText(FungiLogFilePath))
		{
			sw.WriteLine($"{logPrefix}{msg}");
		}
	}
	
	Coroutine profileRoutine;
	/// <summary>
	/// Starts the unity profiling to the given duration. Logs to the log directory and afterwards renames the .raw file to .txt
	/// </summary>
	/// <param name="duration">Duration in realtime seconds</param>
	/// <returns>False if profiling is not supported or already running</returns>
	public bool StartProfiling(float duration, Action<string> result)
	{
		if (Profiler.supported == false)
			return false;
		// profileRoutine is cleared when profiling stops, not after the rename, so a new capture
		// can start during the wait.
		if (profileRoutine != null) //Already profiling
			return false;

		var path = Path.Combine(LogDirectory, CreateProfilerLogFilename());
		profileRoutine = StartCoroutine(_startProfiling(path, duration, result));
		return true;
	}

	private string CreateProfilerLogFilename()
    {
		var dt = DateTime.UtcNow;
		return $"profile {Misc.FilenameCompatibleTimestring(dt)}.raw";
    }

	IEnumerator _startProfiling(string path, float duration, Action<string> result)
	{
		Profiler.logFile = path;
		// While the profiler is enabled, its binary log is written to the given path.
		Profiler.enableBinaryLog = true;
		Profiler.enabled = true;
		yield return new WaitForSecondsRealtime(duration);
		Profiler.enabled = false;
		this.profileRoutine = null;

		yield return new WaitForSecondsRealtime(duration * 2); //Wait for log to finish writing
		// Replaces the final "raw" with "txt", so "profile X.raw" becomes "profile X.txt", then
		// reports the new path through the callback.
		var txtpath = path.Substring(0, path.Length - 3) + "txt";
		File.Move(path, txtpath);
		result("Profile saved to " + txtpath);
	}
}
