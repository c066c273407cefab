// Stand-in for Unity's engine: JsonUtility over System.Text.Json, with fields (not properties) as Unity serializes them.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions
		{
			IncludeFields = true,
			TypeInfoResolver = new DefaultJsonTypeInfoResolver
			{
				Modifiers =
				{
					ti =>
					{
						if (ti.Kind != JsonTypeInfoKind.Object) return;
						for (int i = ti.Properties.Count - 1; i >= 0; i--)
							if (ti.Properties[i].AttributeProvider is PropertyInfo) ti.Properties.RemoveAt(i);
					}
				}
			}
		};

		/// <summary>
		/// Arrays and primitives at the top level also parse here; Unity's JsonUtility rejects
		/// them.
		/// </summary>
		public static T FromJson<T>(string json)
			=> string.IsNullOrEmpty(json) ? default(T) : JsonSerializer.Deserialize<T>(json, s_Options);
	}
}
