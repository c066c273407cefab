using System;
using UnityEngine;

public static class JsonHelper
{
	[Serializable]
	class Wrapper<T>
	{
		public T[] array;
	}

	/// <summary>
	/// A top-level JSON array read with JsonUtility, which takes only objects.
	/// </summary>
	public static T[] GetJsonArray<T>(string json)
	{
		return JsonUtility.FromJson<Wrapper<T>>("{\"array\":" + json + "}").array;
	}
}
