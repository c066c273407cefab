/*
 * Creates one GoogleAdMobMgr component on its own GameObject, parented under GameApp when that
 * exists. Repeated Init calls return early, and GetGameObject returns null until Init has run.
 */
using UnityEngine;

public class GoogleAdMobMgr : MonoBehaviour{
    static public GoogleAdMobMgr mInstance { get; private set; }
    

    internal static GameObject GetGameObject(){
        if(mInstance == null){
            return null;
        }else{
            return mInstance.gameObject;
        }        
    }

    public static void Init(){
        if (mInstance != null) { return; }

        GameObject moEvent = new GameObject("GoogleAdMobMgr");
        if (GameApp.mInstance != null) {
            moEvent.transform.parent = GameApp.mInstance.transform;
        }
        mInstance = moEvent.AddComponent<GoogleAdMobMgr>();
           
    }

    

}
