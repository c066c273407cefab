// Stand-in for Unity's engine: Resources.Load from the host's asset root (prefabs as .prefab.json, textures as .png, text files) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;

		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

		public string text { get { return new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true).ReadToEnd(); } }
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		// the same asset object for the same path and kind, as Unity's
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance;
			string file = Path.Combine(EngineHost.AssetRoot ?? "", path);
			if (typeof(Component).IsAssignableFrom(type))
				return (Load(path, typeof(GameObject)) as GameObject)?.GetComponent(type);
			Object asset = null;
			// Only these three kinds are looked for, each at fixed extensions under
			// EngineHost.AssetRoot, and any other type gives null here. Unity loads any asset type
			// kept under a Resources folder.
			if (type.IsAssignableFrom(typeof(GameObject)) && File.Exists(file + ".prefab.json")) asset = Cached(file + ".prefab.json", Prefab.Load);
			else if (type.IsAssignableFrom(typeof(Texture2D)) && File.Exists(file + ".png")) asset = Cached(file + ".png", LoadTexture);
			else if (type.IsAssignableFrom(typeof(TextAsset)))
				foreach (string ext in new[] { "", ".txt", ".bytes", ".json" })
					if (File.Exists(file + ext)) { asset = Cached(file + ext, f => new TextAsset(File.ReadAllBytes(f))); break; }
			if (asset != null && !(asset is GameObject)) asset.name = Path.GetFileName(path);
			return asset;
		}

		static Object Cached(string file, Func<string, Object> load)
		{
			if (!s_Cache.TryGetValue(file, out Object asset) || !asset) s_Cache[file] = asset = load(file);
			return asset;
		}

		static Object LoadTexture(string file)
		{
			var tex = new Texture2D(0, 0, TextureFormat.ARGB32, false);
			tex.LoadImage(File.ReadAllBytes(file));
			return tex;
		}
	}
}
