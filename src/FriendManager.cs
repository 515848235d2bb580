// The friends window, hidden by Menu.JoinChallenge when a challenge starts.
using UnityEngine;

public class FriendManager : MonoBehaviour {

    public static FriendManager instance;

    void Awake()
    {
        instance = this;
    }
}
