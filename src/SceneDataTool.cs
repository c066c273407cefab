/*
 * Holds the scene path, scene id and file lists that SceneLoad fills before a load and
 * SceneLoadInfo reads during it. LoadCFG parses a JSON object whose "GUI" and "independent"
 * entries each carry a "files" array.
 */
using System;
using Waste;

public static class SceneDataTool {
	public static SceneDataTool.CFGINFO_T mInfo = new SceneDataTool.CFGINFO_T();

	public static string mScenePath = string.Empty;

	public static string mNameId = string.Empty;

	public class CFGINFO_T {
		public string[] GUI;

		public string[] independent;
	}

	public static bool LoadCFG(string file) {
		string text = AssetBundleManager.ABLoadText(file, ".json");
		if (string.IsNullOrEmpty(text)) {
			return false;
		}
		SimpleJSON.JSONNode jsonData = null;
		try {
			jsonData = SimpleJSON.JSON.Parse(text);
		} catch (Exception exception) {
			FWDebugUtil.LogError("Bad scene json file {0} : {1}", file, exception.ToString());
		}
		if (jsonData == null || jsonData.AsObject == null){
			return false;
		}
		// Both lists are reset only after parsing succeeds, so a failed load keeps the previous
		// lists, and a missing key leaves its list empty. For {"GUI":{"files":["hud","map"]}}, GUI
		// becomes ["hud","map"] and independent stays empty. Other keys are read but ignored.
		mInfo.GUI = mInfo.independent = new string[0];
		foreach(var kp in jsonData.AsObject) {
			var jn = kp.Value;
			var fileNodes = jn["files"];
			string[] files = new string[fileNodes.Count];
			for (int count = fileNodes.Count, k = 0; k < count; k++) {
				files[k] = fileNodes[k].Value;
			}
			if (string.Compare(kp.Key, "GUI") == 0) {
				mInfo.GUI = files;
			} else if (string.Compare(kp.Key, "independent") == 0) {
				mInfo.independent = files;
			}
		}
		return true;
	}
}
