/*
 * Creates one GoogleGDPRMgr component under GameApp, as the other managers do. On its first frame
 * it calls CheckForConsent on the current Android activity, read from UnityPlayer's static
 * currentActivity field. The call goes through AndroidJavaObject, so it relies on the Android
 * player. GetGameObject returns null before Init.
 */
using UnityEngine;
public class GoogleGDPRMgr : MonoBehaviour
{
    static public GoogleGDPRMgr mInstance { get; private set; }
    

    internal static GameObject GetGameObject(){
        if(mInstance == null){
            return null;
        }else{
            return mInstance.gameObject;
        }        
    }

    public static void Init(){
        if (mInstance != null) { return; }

        GameObject moEvent = new GameObject("GoogleGDPRMgr");
        if (GameApp.mInstance != null) {
            moEvent.transform.parent = GameApp.mInstance.transform;
        }
        mInstance = moEvent.AddComponent<GoogleGDPRMgr>();
           
    }

    // Start is called before the first frame update
    void Start()
    {
        AndroidJavaObject currentActivity  = null;
        AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        currentActivity   = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity .Call("CheckForConsent"); // 該当するJavaメソッド名
    }
}
