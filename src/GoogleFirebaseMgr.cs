/*
 * Turns on Firebase Analytics once its dependencies check out, and forwards game events to it as
 * string parameters. Init builds the singleton GameObject. Unity's Start on that component then
 * runs the async dependency check, whose continuation sets the sign-up property, the device user
 * id and session timing. LogEvent turns a flat JSON object into one Parameter per key and logs
 * them under the given event name.
 */
using UnityEngine;

using System.Collections.Generic;
using Firebase;
using Firebase.Analytics;
using System;
using SimpleJSON;

public class GoogleFirebaseMgr : MonoBehaviour {
    static public GoogleFirebaseMgr mInstance { get; private set; }
    /// <summary>
    /// Starts as UnavailableOther and holds the latest result of the dependency check.
    /// </summary>
    private static DependencyStatus mDependencyStatus = DependencyStatus.UnavailableOther;
    static bool firebaseInitialized = false;
    /// <summary>
    /// Shared by every LogEvent call and cleared first, so parameters from an earlier event never
    /// carry over.
    /// </summary>
    static List<Parameter> pl = new List<Parameter>();

    internal static GameObject GetGameObject(){
        if(mInstance == null){
            return null;
        }else{
            return mInstance.gameObject;
        }        
    }

    public static void Init() {
        if (mInstance != null) { return; }

        GameObject moEvent = new GameObject("GoogleFirebaseMgr");
        if (GameApp.mInstance != null) {
            moEvent.transform.parent = GameApp.mInstance.transform;
        }
        mInstance = moEvent.AddComponent<GoogleFirebaseMgr>();
    }

    // Start is called before the first frame update
    void Start() {

        Firebase.FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {
            mDependencyStatus = task.Result;
            if (mDependencyStatus == DependencyStatus.Available) {
                InitializeFirebase();
            } else {
                FWDebugUtil.LogError(
                  "Could not resolve all Firebase dependencies: " + mDependencyStatus);
            }
        });
    }

    void InitializeFirebase() {
        FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
        FWDebugUtil.Log("Set user properties.");
        FirebaseAnalytics.SetUserProperty(FirebaseAnalytics.UserPropertySignUpMethod, AssetBundleUri.m_app_platform);
        FirebaseAnalytics.SetUserId(xd_gameware.GetDeviceID());
        // Sessions need 10 seconds of activity to count and time out after 30 minutes.
        FirebaseAnalytics.SetMinimumSessionDuration(new TimeSpan(0, 0, 10));
        FirebaseAnalytics.SetSessionTimeoutDuration(new TimeSpan(0, 30, 0));

        firebaseInitialized = true;
    }

    /// <summary>
    /// Needs Init to have run; otherwise it warns and drops the event. JSON that fails to parse or
    /// is not an object also logs nothing. Each value is cast to string, so {"level":3} is sent as
    /// level with the value "3".
    /// </summary>
    static public void LogEvent(string e, string jsonDataString) {
        if(mInstance == null) {
            FWDebugUtil.LogWarning("GoogleFirebaseMgr not init .");
            return;
        }
        JSONNode jsonData = null;
        try {
            jsonData = JSON.Parse(jsonDataString);
        } catch (Exception exception) {
            FWDebugUtil.LogError("Bad json str: {0}", exception.ToString());
        }
        if (jsonData == null || jsonData.AsObject == null){
            return;
        }
        pl.Clear();
        foreach(var kp in jsonData.AsObject) {
            pl.Add (new Parameter(kp.Key, ((string)kp.Value)));
        }
        var plArray = pl.ToArray();
        // Log an event with multiple parameters, passed in as an array.
        FirebaseAnalytics.LogEvent(
          e,
          plArray);
    }

}
