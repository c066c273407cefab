// Stand-in for NGUI: UICamera, the static state of the current touch and Notify. It reads no input.
// The host's part or a test plays a touch by setting the state and sending NGUI's messages in NGUI's
// order with Notify (GameObject.SendMessage, no receiver required; nothing is sent to an inactive object).
// A drag of `go` from screen point p by d, then a click:
//   UICamera.currentCamera = cam;              // by default the camera of the first UICamera enabled
//   UICamera.currentTouchID = 0;               // -1 left mouse button; -2/-3 (other buttons) are ignored by src
//   UICamera.currentTouch = new UICamera.MouseOrTouch { pos = p };
//   UICamera.hoveredObject = go;               // the object under the touch
//   UICamera.lastHit = hit;                    // RaycastHit whose point is the world point touched
//   UICamera.Notify(go, "OnPress", true);
//   UICamera.currentTouch.delta = d; UICamera.currentTouch.totalDelta += d; UICamera.currentTouch.pos += d;
//   UICamera.Notify(go, "OnDragStart", null);
//   UICamera.Notify(go, "OnDrag", d);          // once per move, with delta/totalDelta/pos updated
//   UICamera.hoveredObject = target;           // where it is released
//   UICamera.Notify(go, "OnDragEnd", null);    // before the release, as NGUI does
//   UICamera.Notify(go, "OnPress", false);
//   if (UICamera.currentTouch.clickNotification != UICamera.ClickNotification.None) UICamera.Notify(go, "OnClick", null);
// A click alone: OnPress true, OnPress false, OnClick, with a fresh MouseOrTouch (clickNotification Always).
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ClickNotification { None, Always, BasedOnDelta }

	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public ClickNotification clickNotification = ClickNotification.Always;
	}

	public delegate void OnScreenResize();

	public static List<UICamera> list = new List<UICamera>();
	public static Camera currentCamera;
	public static MouseOrTouch currentTouch;
	public static int currentTouchID = -1;
	public static GameObject hoveredObject;
	public static RaycastHit lastHit;
	public static OnScreenResize onScreenResize;

	static int mScreenW, mScreenH;
	Camera mCam;

	public Camera cachedCamera { get { if (mCam == null) mCam = GetComponent<Camera>(); return mCam; } }

	protected void OnEnable()
	{
		list.Add(this);
		if (currentCamera == null) currentCamera = cachedCamera;
	}

	protected void OnDisable()
	{
		list.Remove(this);
		if (currentCamera == cachedCamera) currentCamera = list.Count > 0 ? list[0].cachedCamera : null;
	}

	// The first UICamera calls onScreenResize when the screen size changed.
	protected void Update()
	{
		if (list.Count == 0 || list[0] != this) return;
		if (mScreenW == Screen.width && mScreenH == Screen.height) return;
		bool first = mScreenW == 0;
		mScreenW = Screen.width;
		mScreenH = Screen.height;
		if (!first && onScreenResize != null) onScreenResize();
	}

	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}
}
