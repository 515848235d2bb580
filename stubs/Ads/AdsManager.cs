// Stand-in for the ad service: showing an ad writes "ad shown" to the log.
using UnityEngine;

public class AdsManager
{
    public static readonly AdsManager instance = new AdsManager();

    public void ShowAd()
    {
        Debug.Log("ad shown");
    }
}
