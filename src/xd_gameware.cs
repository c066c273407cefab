using System;
using System.Security.Cryptography;
using System.Text;

public static class xd_gameware
{
	/// <summary>
	/// Seconds since 1970 (UTC).
	/// </summary>
	public static int GetCurTime()
	{
		return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	/// <summary>
	/// A stable id of this machine that does not show its name.
	/// </summary>
	public static string GetDeviceID()
	{
		return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
	}
}
