// Stand-in for the native share sheet: writes the text that would be shared, and where, to the log.
using UnityEngine;

public static class SPShareUtility
{
    public static void TwitterShare(string text)
    {
        Debug.Log("Share on Twitter: " + text);
    }

    public static void FacebookShare(string text)
    {
        Debug.Log("Share on Facebook: " + text);
    }
}
