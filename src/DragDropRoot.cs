using UnityEngine;

/// <summary>
/// Add to a panel in order to parent dragged objects to this panel, essentially separating them from its original hierarchy.
/// </summary>

[AddComponentMenu("NGUI/Examples/Drag and Drop Root")]
public class DragDropRoot : MonoBehaviour
{
	static public Transform root;

	/// <summary>
	/// The most recently enabled root wins. Disabling clears the root only if it is still the
	/// current one.
	/// </summary>
	void OnEnable() { root = transform; }
	void OnDisable () { if (root == transform) root = null; }
}
