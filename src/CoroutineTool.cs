/*
 * Helpers for Unity coroutines. Common yield instructions are cached so they are reused instead of
 * allocated. Two wrappers step an IEnumerator inside try/catch, so an exception is logged under a
 * name and ends only that coroutine. There is also a wait for the asset bundle unload flag to
 * clear, and a one-step manual advancer. The wrappers return enumerators meant to be passed to
 * StartCoroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Waste;

/// <summary>
/// 协程工具类
/// </summary>
public class CoroutineTool
{
    public static WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
    public static WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();
    public static WaitForSeconds waitForSeconds_0_5 = new WaitForSeconds(0.5f);
    public static WaitForSeconds waitForSeconds_0_2 = new WaitForSeconds(0.2f);
    public static WaitForSeconds waitForSeconds_0_05 = new WaitForSeconds(0.05f);
    public static WaitForSeconds waitForSeconds_0_02 = new WaitForSeconds(0.02f);
    public static WaitForSeconds waitForSeconds_1 = new WaitForSeconds(1);
    public static WaitForSeconds waitForSeconds_2 = new WaitForSeconds(2);
    public static WaitForSeconds waitForSeconds_5 = new WaitForSeconds(5);
    public static WaitForSeconds waitForSeconds_0_37 = new WaitForSeconds(0.37f);
    public static WaitForSeconds waitForSeconds_0_15 = new WaitForSeconds(0.15f);
    public static WaitForSeconds waitForSeconds_60 = new WaitForSeconds(60);

    /// <summary>
    /// Keyed by exact float value, so 0.5f and a computed 0.50000001f get separate entries.
    /// </summary>
    public static Dictionary<float, WaitForSeconds> waitForSecondsMap = null;

    static CoroutineTool()
    {
        waitForSecondsMap = new Dictionary<float, WaitForSeconds>(10);
    }

    /// <summary>
    /// Returns the cached WaitForSeconds for secs, creating and storing one on the first request.
    /// </summary>
    public static WaitForSeconds GetWaitForSeconds(float secs)
    {
        var dic = waitForSecondsMap;

        if (dic.ContainsKey(secs))
        {
            return dic[secs];
        }

        var wait = new WaitForSeconds(secs);
        waitForSecondsMap.Add(secs, wait);

        return wait;
    }

    /// <summary>
    /// 启用安全协程. 
    /// 直接使用StartCoroutine 如果在执行过程中遇到异常的话, MonoBehavior将会停止Update()不再刷新
    /// </summary>
    public static IEnumerator BoostCoroutine(string name, IEnumerator fn)
    {
        List<IEnumerator> list = null;
        IEnumerator routine = fn;
        // MoveNext runs inside the try and the yield sits outside it, because C# forbids yield
        // return in a try block that has a catch.
        while (true)
        {
            try
            {
                if (routine.MoveNext() == false)
                {
                    // A finished child pops its parent, whose next MoveNext resumes after the line
                    // that yielded the child.
                    if (list == null || list.Count == 0)
                    {
                        yield break;
                    }

                    var index = list.Count - 1;
                    routine = list[index];
                    list.RemoveAt(index);
                    continue;
                }
            }
            catch (System.Exception e)
            {
                FWDebugUtil.LogError("BoostCoroutine {0} Error : {1}", name, e.ToString());
                yield break;
            }

            var current = routine.Current;
            // A yielded IEnumerator is run inline by pushing the parent, so its exceptions are
            // caught here too; null, WaitForSeconds, Coroutine and other values go to Unity.
            if (current is IEnumerator)
            {
                if (list == null)
                {
                    list = new List<IEnumerator>(10);
                }
                list.Add(routine);
                routine = current as IEnumerator;
            }
            else
            {
                yield return current;
            }
        }
    }

    /// <summary>
    /// Nested IEnumerators are yielded to Unity untouched, so only exceptions from fn's own
    /// MoveNext are caught and logged.
    /// </summary>
    public static IEnumerator SafeCoroutine(string name, IEnumerator fn)
    {
        IEnumerator routine = fn;
        while (true)
        {
            try
            {
                if (routine.MoveNext() == false)
                {
                    break;
                }
            }
            catch (System.Exception e)
            {
                FWDebugUtil.LogError("SafeCoroutine {0} Error : {1}", name, e.ToString());
                break;
            }
            yield return routine.Current;
        }
        yield break;
    }

    public static IEnumerator WaitForUnloadUnusedAssets()
    {
        if (AssetBundleManager.unloadUnusedAssetsPosted == false)
        {
            yield break;
        }

        FWDebugUtil.LogNote("[CoroutineTool]Waiting for UnloadUnusedAssets");

        // Logs at most once per 5000 ms of TickCount while the unload flag stays set.
        var tick = Environment.TickCount;
        while (true)
        {
            yield return waitForEndOfFrame;
            if (Environment.TickCount - tick > 5000)
            {
                tick = Environment.TickCount;

                var activeCount = GCOptimize.X_IntToString(AssetBundleWorker.mInstance.activeRequests.Count);

                FWDebugUtil.LogNote("Waiting for UnloadUnusedAssets long time : activeRequests.Count={0}", activeCount);
            }

            if (AssetBundleManager.unloadUnusedAssetsPosted == false)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Advances fn one step and nulls the caller's variable once it finishes, so later calls return
    /// at once; Current is ignored, so yielded waits do not delay it.
    /// </summary>
    public void UpdateCoroutine(ref IEnumerator fn)
    {
        if (fn == null)
        {
            return;
        }

        if (fn.MoveNext())
        {
            return;
        }

        fn = null;
    }
}
