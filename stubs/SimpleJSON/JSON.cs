// Stand-in for SimpleJSON: JSON.Parse into JSONNode trees (objects, arrays, values), read with System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

namespace SimpleJSON
{
	public static class JSON
	{
		static readonly JsonDocumentOptions sOptions = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

		public static JSONNode Parse(string aJSON) {
			using (JsonDocument doc = JsonDocument.Parse(aJSON, sOptions))
				return From(doc.RootElement);
		}

		static JSONNode From(JsonElement e) {
			switch (e.ValueKind) {
				case JsonValueKind.Object:
					JSONObject o = new JSONObject();
					foreach (JsonProperty p in e.EnumerateObject())
						o.mItems[p.Name] = From(p.Value);
					return o;
				case JsonValueKind.Array:
					JSONArray a = new JSONArray();
					foreach (JsonElement i in e.EnumerateArray())
						a.mItems.Add(From(i));
					return a;
				case JsonValueKind.String:
					return new JSONValue(e.GetString());
				default:
					return new JSONValue(e.GetRawText());
			}
		}
	}

	public abstract class JSONNode
	{
		// a missing key or index reads as an empty value (Count 0)
		public virtual JSONNode this[int aIndex] { get { return new JSONValue(""); } }
		public virtual JSONNode this[string aKey] { get { return new JSONValue(""); } }
		public virtual int Count { get { return 0; } }
		public virtual string Value { get { return ""; } }
		public virtual JSONObject AsObject { get { return this as JSONObject; } }

		public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }
	}

	public class JSONObject : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
	{
		internal readonly Dictionary<string, JSONNode> mItems = new Dictionary<string, JSONNode>();

		/// <summary>
		/// A missing key gives a new empty JSONValue, which is never null, whereas SimpleJSON gives
		/// a lazy-creator node that compares equal to null, so `node[key] == null` tests that hold
		/// there are false here.
		/// </summary>
		public override JSONNode this[string aKey] { get { JSONNode n; return mItems.TryGetValue(aKey, out n) ? n : base[aKey]; } }
		public override int Count { get { return mItems.Count; } }

		public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() { return mItems.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	class JSONArray : JSONNode
	{
		internal readonly List<JSONNode> mItems = new List<JSONNode>();

		public override JSONNode this[int aIndex] { get { return aIndex >= 0 && aIndex < mItems.Count ? mItems[aIndex] : base[aIndex]; } }
		public override int Count { get { return mItems.Count; } }
	}

	// a string, number, true/false or null: Value is its text
	class JSONValue : JSONNode
	{
		readonly string mValue;

		internal JSONValue(string value) { mValue = value; }

		public override string Value { get { return mValue; } }
	}
}
