// Stand-in for Photon PUN's ConnectAndJoinRandom utility script: connects, joins a random room, or creates one for two players.
using UnityEngine;

public class ConnectAndJoinRandom : MonoBehaviour
{
    public bool ConnectInUpdate = true;
    public byte Version = 1;

    public virtual void Update()
    {
        if (enabled && ConnectInUpdate && !PhotonNetwork.connected)
        {
            ConnectInUpdate = false;
            PhotonNetwork.ConnectUsingSettings(this.Version + "." + Application.loadedLevel);
        }
    }

    public virtual void OnConnectedToMaster()
    {
        if (enabled)
        {
            PhotonNetwork.JoinRandomRoom();
        }
    }

    public virtual void OnPhotonRandomJoinFailed()
    {
        if (enabled)
        {
            PhotonNetwork.CreateRoom(null, new RoomOptions() { maxPlayers = 2 }, null);
        }
    }
}
