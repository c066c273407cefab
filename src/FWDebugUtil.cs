using System;
using UnityEngine;

/// <summary>
/// Logging facade over the engine's Debug: string.Format style, the format used as is without arguments.
/// </summary>
public static class FWDebugUtil
{
	static string Format(string format, object[] args)
	{
		return args == null || args.Length == 0 ? format : string.Format(format, args);
	}

	public static void Log(string format, params object[] args)
	{
		Debug.Log(Format(format, args));
	}

	public static void LogNote(string format, params object[] args)
	{
		Debug.Log("[Note] " + Format(format, args));
	}

	public static void LogWarning(string format, params object[] args)
	{
		Debug.LogWarning(Format(format, args));
	}

	public static void LogError(string format, params object[] args)
	{
		Debug.LogError(Format(format, args));
	}

	public static void Exception(Exception ex, object context)
	{
		Debug.LogException(ex);
	}
}
