/*
 * Loads two textures into the static slots of NGUIFlowTexture and NGUIFlowCircle, and keeps two
 * prefabs from the font bundle paths in static fields. The FLOWINOUT texture goes to
 * NGUIFlowCircle. Unload only sets all four references to null and unloads nothing itself.
 */
using Waste;
using UnityEngine;



public class GameResident {
	internal static string gFLOWLIGHT = "gl-shader/GFX/FLOWLIGHT";
	internal static string gFLOWINSIDE = "gl-shader/GFX/FLOWINOUT";
	internal static string gWORDART1004 = "font-stable/WORDART-1004";
	internal static string gWORDART1001 = "font-stable/WORDART-1001";
	internal static GameObject WORDART1001;
	internal static GameObject WORDART1004;

	static public void LoadToGame() {
		var texPath = gFLOWLIGHT;
		NGUIFlowTexture.gFLOWLIGHT = AssetBundleManager.Load<Texture>(texPath);
		texPath = gFLOWINSIDE;
		NGUIFlowCircle.gFLOWCIRCLE = AssetBundleManager.Load<Texture>(texPath);
		var pathTxt = gWORDART1001;
		WORDART1001 = AssetBundleManager.Load<GameObject>(pathTxt);
		pathTxt = gWORDART1004;
		WORDART1004 = AssetBundleManager.Load<GameObject>(pathTxt);
	}

	static public void Unload() {
		NGUIFlowTexture.gFLOWLIGHT = null;
		NGUIFlowCircle.gFLOWCIRCLE = null;
		WORDART1001 = null;
		WORDART1004 = null;
	}
}
