/*
 * Starts the Unity Analytics SDK when this component first becomes active.
 */
using UnityEngine;
using System.Security.Cryptography;
using UnityEngine.Cloud.Analytics;

public class Analytics : MonoBehaviour {


    // Use this for initialization
    void Start ()
    {
        // Start runs only once per component instance, so the SDK starts once here.
        UnityAnalytics.StartSDK("YOUR_UNITY_ANALYTICS_APPLICATION_ID");
    }
}
