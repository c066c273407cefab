/*
 * Extension that starts fn on a MonoBehaviour, wrapped by CoroutineTool.BoostCoroutine for
 * exception logging.
 */
using System.Collections;
using UnityEngine;

public static class CoroutineToolX
{
    public static void X_StartBoostCoroutine(this MonoBehaviour obj, string name, IEnumerator fn)
    {
        var newfn = CoroutineTool.BoostCoroutine(name, fn);
        obj.StartCoroutine(newfn);
    }
}
