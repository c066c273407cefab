using UnityEngine;

/// <summary>
/// The parts of a scroll view's layout: content, drag collider, hide bar and the sticker's anchor.
/// </summary>
public class M3SVSettings : MonoBehaviour
{
	public Transform tabGo;
	public Transform TopSticker;
	public BoxCollider dragInst;
	public UIWidget hideBarIn;
}
