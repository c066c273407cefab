using UnityEngine;

/// <summary>
/// Script used in conjunction with DragDropItem.
/// </summary>

[AddComponentMenu("NGUI/Examples/Drag and Drop Surface")]
public class DragDropSurface : MonoBehaviour
{
    /// <summary>
    /// Empty handler. The dragged item passes the hovered object to its own release callback.
    /// </summary>
    void OnDrop(GameObject go) { }
}
