// Stand-in for Unity's engine: Camera as an orthographic mapping of screen pixels, and the Screen it maps.
namespace UnityEngine
{
	public static class Screen
	{
		internal const int kWidth = 720, kHeight = 1280;

		public static int width { get; private set; } = kWidth;
		public static int height { get; private set; } = kHeight;

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}

	public sealed class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public int cullingMask { get; set; } = -1;

		public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
		public float aspect { get { return Screen.height == 0 ? 1f : (float)Screen.width / Screen.height; } }

		// viewport (0..1) to the camera's orthographic view volume in world space
		Vector3 ViewportToWorldPoint(Vector3 v)
		{
			var local = new Vector3((v.x - 0.5f) * 2f * orthographicSize * aspect, (v.y - 0.5f) * 2f * orthographicSize, v.z);
			return transform.position + transform.rotation * local;
		}

		Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
		}

		/// <summary>
		/// Every camera acts as orthographic here, so all rays run parallel to the camera's
		/// forward; in Unity only orthographic cameras do that, and perspective rays spread out.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 pos)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane)), transform.rotation * Vector3.forward);
		}
	}
}
