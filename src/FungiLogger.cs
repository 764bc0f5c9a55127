/*
 * Routes game log messages to listeners and, optionally, to the Unity console. Each instance
 * method checks LogEnabled, prepends the overridable LogPrefix, then invokes the static
 * OnGlobalLog, the instance's own OnLog and, when LogGlobalToConsole is set, the matching Debug
 * call. The static LogGlobal methods skip the prefix, the LogEnabled check and the instance hook.
 * LogToFile subscribes to OnGlobalLog to write messages to disk.
 */
using UnityEngine;
using System;
using Util;
using UnityEngine.Profiling;
using Mobile;
using System.Security.Principal;

public class FungiLogger : MonoBehaviour
{
	/// <summary>
	/// Static, so it is shared by every logger instance and the static methods. One subscriber
	/// receives messages from all of them.
	/// </summary>
	public static Action<string, LogType> OnGlobalLog;

	public Action<string, LogType> OnLog;
	/// <summary>
	/// Only LogError sets this, and only ever to true.
	/// </summary>
	public bool HasError { get; private set; }

	public bool LogEnabled { get; set; } = true;
	/// <summary>
	/// Static, so this one switch controls console output for all instances and for the static
	/// methods.
	/// </summary>
	public static bool LogGlobalToConsole { get; set; } = true;

    public enum LogType
    {
		Normal,
        Warning,
        Recovery,
        Error
    }

    /// <summary>
    /// Empty by default, so messages pass through unchanged unless a subclass overrides it.
    /// </summary>
    protected virtual string LogPrefix
    {
        get { return string.Empty; }
    }
    
    public virtual void Log(string msg)
    {
        if (!LogEnabled) return;
        var msgWithPrefix = LogPrefix + msg;
        OnGlobalLog?.Invoke(msgWithPrefix, LogType.Normal);
        OnLog?.Invoke(msgWithPrefix, LogType.Normal);
		if(LogGlobalToConsole)
	        Debug.Log(msgWithPrefix);
    }
    public virtual void LogError(string msg)
    {
        // Set before the LogEnabled check, so an error is recorded even while output is disabled.
        HasError = true;
        if (!LogEnabled) return;
        var msgWithPrefix = LogPrefix + msg;
        OnGlobalLog?.Invoke(msgWithPrefix, LogType.Error);
        OnLog?.Invoke(msgWithPrefix, LogType.Error);
		if(LogGlobalToConsole)
	        Debug.LogError(msgWithPrefix);
    }
    public virtual void LogWarning(string msg)
    {
		if (!LogEnabled) return;
        var msgWithPrefix = LogPrefix + msg;
        OnGlobalLog?.Invoke(msgWithPrefix, LogType.Warning);
        OnLog?.Invoke(msgWithPrefix, LogType.Warning);
		if(LogGlobalToConsole)
	        Debug.LogWarning(msgWithPrefix);
    }
    public virtual void LogRecovery(string msg)
    {
		if (!LogEnabled) return;
        var msgWithPrefix = LogPrefix + msg;
        OnGlobalLog?.Invoke(msgWithPrefix, LogType.Recovery);
        OnLog?.Invoke(msgWithPrefix, LogType.Recovery);
		// Unity has no recovery console level, so this uses Debug.Log while listeners still
		// receive LogType.Recovery.
		if(LogGlobalToConsole)
	        Debug.Log(msgWithPrefix);
    }

    /// <summary>
    /// Only global listeners and the console receive this; no prefix is added and LogEnabled is not
    /// consulted.
    /// </summary>
    public static void LogGlobal(string msg)
    {
        OnGlobalLog?.Invoke(msg, LogType.Normal);
		if(LogGlobalToConsole)
	        Debug.Log(msg);
    }

    public static void LogGlobalError(string msg)
    {
        OnGlobalLog?.Invoke(msg, LogType.Error);
		if(LogGlobalToConsole)
	        Debug.LogError(msg);
    }

    public static void LogGlobalWarning(string msg)
    {
        OnGlobalLog?.Invoke(msg, LogType.Warning);
		if(LogGlobalToConsole)
			Debug.LogWarning(msg);
    }
}
