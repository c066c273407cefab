// Stand-in for Unity's engine: Material (shader and named properties kept in dictionaries) and Shader (just its name).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		Shader() { }

		// no shaders are compiled here: a shader is known by its name only
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

		public Material(Shader shader) { this.shader = shader; }

		public Shader shader { get; set; }

		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public void SetFloat(string name, float value) { m_Floats[name] = value; }
		public float GetFloat(string name) => m_Floats.TryGetValue(name, out float v) ? v : 0f;
		public void SetColor(string name, Color value) { m_Colors[name] = value; }
		public Color GetColor(string name) => m_Colors.TryGetValue(name, out Color v) ? v : Color.white;
		public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
		public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out Texture v) ? v : null;
	}
}
