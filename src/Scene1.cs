/*
 * Tracks the GameObjects that belong to the current scene and destroys them all when the scene
 * ends, after clearing pooled audio.
 */
using System;
using System.Collections.Generic;
using Waste;

public class Scene1 {
	private List< UnityEngine.GameObject > mObjs = new List<UnityEngine.GameObject>();

	public void Add(UnityEngine.GameObject go) {
		// Each object is listed once, so EndScene destroys it at most once.
		if (!mObjs.Contains(go)) {
			mObjs.Add(go);
		}
	}

	public void EndScene() {
		ReSet();
		// The list is emptied before destroying. Objects already destroyed elsewhere compare equal
		// to null in Unity and are skipped.
		UnityEngine.GameObject[] objs = mObjs.ToArray();
		mObjs.Clear();
		int count = objs.Length;
		for (int i = 0; i < count; i++) {
			UnityEngine.GameObject obj = objs[i];
			if (obj != null) {
				UnityEngine.Object.Destroy(obj);
			}
		}
	}

	public static void ReSet() {
		try {
			AudioSourceMgr.Clear();
		}
		catch (Exception ex) {
			FWDebugUtil.Exception(ex, null);
		}
	}
}
