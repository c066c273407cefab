using UnityEngine;

/// <summary>
/// Turns its bounds into a container for Drag and Drop Items.
/// </summary>

[AddComponentMenu("NGUI/Examples/Drag and Drop Container")]
public class DragDropContainer : MonoBehaviour
{
	/// <summary>
	/// Transform that will be assigned to the dropped object.
	/// This is commonly a table, grid, or even the container itself.
	/// </summary>

	public Transform reparentTarget;

	protected virtual void Start ()
	{
		// Automatically set the parent when the scene starts
		if (reparentTarget == null)
		{
			// Falls back to this object, so a container with no target assigned receives dropped
			// items itself.
			reparentTarget = transform;
		}
	}
}
