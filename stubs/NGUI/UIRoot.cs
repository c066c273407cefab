// Stand-in for NGUI: UIRoot, the virtual screen height of the UI; it scales itself so that this height
// is 2 world units (the height seen by an orthographic UI camera of size 1).
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	// Flexible: one unit per pixel; Constrained: the manual size fitted to the screen.
	public enum Scaling { Flexible, Constrained }

	public Scaling scalingStyle = Scaling.Constrained;
	public int manualWidth = 1280;
	public int manualHeight = 720;
	public bool fitWidth = false;
	public bool fitHeight = true;

	public int activeHeight
	{
		get
		{
			float w = Screen.width, h = Screen.height;
			if (scalingStyle == Scaling.Flexible || w < 1f || h < 1f) return Screen.height;
			float byWidth = manualWidth * h / w;
			if (fitWidth && fitHeight) return Mathf.RoundToInt(Mathf.Max(byWidth, manualHeight));
			return fitWidth ? Mathf.RoundToInt(byWidth) : manualHeight;
		}
	}

	protected void Awake() { Update(); }

	protected void Update()
	{
		float s = 2f / activeHeight;
		transform.localScale = new Vector3(s, s, s);
	}

	// Virtual units per screen pixel.
	public float pixelSizeAdjustment
	{
		get { return Screen.height < 1 ? 1f : activeHeight / (float)Screen.height; }
	}
}
