/*
 * Holds a serialized list of Unity object references assigned in the inspector.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class NGUISasRefList : MonoBehaviour
{
    public List<UnityEngine.Object> assets = new List<UnityEngine.Object>();
    public NGUISasRefList() { }
}
