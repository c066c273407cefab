// Stand-in for Unity's engine: Texture, Texture2D (size only, read from PNG data), TextureFormat, ImageConversion.
namespace UnityEngine
{
	public enum TextureFormat
	{
		ARGB32 = 5,
	}

	public class Texture : Object
	{
		protected Texture() { }

		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width;
			this.height = height;
		}

		// no GPU here: the pixels live nowhere, so there is nothing to upload
		public void Apply() { }
	}

	public static class ImageConversion
	{
		static readonly byte[] s_PngSig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

		// takes the size from the PNG's IHDR chunk; false (texture unchanged) for anything else
		public static bool LoadImage(this Texture2D tex, byte[] data)
		{
			if (tex == null || data == null || data.Length < 24) return false;
			for (int i = 0; i < 8; i++) if (data[i] != s_PngSig[i]) return false;
			if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
			tex.width = ReadInt(data, 16);
			tex.height = ReadInt(data, 20);
			return true;
		}

		static int ReadInt(byte[] d, int o) => (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];
	}
}
