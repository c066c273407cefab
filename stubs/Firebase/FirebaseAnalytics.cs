// Stand-in for Firebase Analytics, a service: each call is logged to the console with what it was given.
using System;
using System.Linq;
using UnityEngine;

namespace Firebase.Analytics
{
	public class Parameter
	{
		internal readonly string mName, mValue;

		/// <summary>
		/// This stub takes only string values; the Firebase class also has Parameter constructors
		/// for long and double values.
		/// </summary>
		public Parameter(string parameterName, string parameterValue) {
			mName = parameterName;
			mValue = parameterValue;
		}
	}

	public static class FirebaseAnalytics
	{
		public const string UserPropertySignUpMethod = "sign_up_method";

		static void Log(string call) { Debug.Log("[FirebaseAnalytics] " + call); }

		public static void LogEvent(string name, params Parameter[] parameters) {
			Log("LogEvent " + name + " {" + string.Join(", ", parameters.Select(p => p.mName + "=" + p.mValue)) + "}");
		}

		public static void SetAnalyticsCollectionEnabled(bool enabled) { Log("SetAnalyticsCollectionEnabled " + enabled); }
		public static void SetMinimumSessionDuration(TimeSpan timeSpan) { Log("SetMinimumSessionDuration " + timeSpan); }
		public static void SetSessionTimeoutDuration(TimeSpan timeSpan) { Log("SetSessionTimeoutDuration " + timeSpan); }
		public static void SetUserId(string userId) { Log("SetUserId " + userId); }
		public static void SetUserProperty(string name, string property) { Log("SetUserProperty " + name + "=" + property); }
	}
}
