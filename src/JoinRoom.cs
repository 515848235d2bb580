/*
 * Connects to Photon and joins or creates a hidden two-player room under a name the caller
 * supplies. SetVariables re-arms the flags, Update starts one connection attempt,
 * OnConnectedToMaster joins the room, and OnJoinedRoom sends an invited player who ends up master
 * client back with an opponent-disconnected popup.
 */
using ExitGames.Client.Photon;
using UnityEngine;

public class JoinRoom : MonoBehaviour
{
    public bool AutoConnect = true;
    public byte Version = 1;
    private bool invited = false;
    public bool ConnectInUpdate = true;
    private string roomName = string.Empty;

    public void SetVariables(string roomname, bool wasInvited)
    {
        roomName = roomname;
        ConnectInUpdate = true;
        AutoConnect = true;
        invited = wasInvited;
    }

    public virtual void Start()
    {
        if (this.enabled)
        {
            // With this off, connecting calls OnConnectedToMaster rather than joining the lobby,
            // so the room join below runs.
            PhotonNetwork.autoJoinLobby = false;
        }
    }

    public virtual void Update()
    {
        if (this.enabled && ConnectInUpdate && AutoConnect && !PhotonNetwork.connected)
        {
            Debug.Log("Update() was called by Unity. Scene is loaded. Let's connect to the Photon Master Server. Calling: PhotonNetwork.ConnectUsingSettings();");
            // Cleared first so later frames don't start another connection while this one is
            // pending.
            ConnectInUpdate = false;
            // The version string joins Version and the level index, e.g. "1.2" for Version 1 in
            // level 2.
            PhotonNetwork.ConnectUsingSettings(this.Version + "." + Application.loadedLevel);
        }
    }


    public virtual void OnConnectedToMaster()
    {
        if (this.enabled)
        {
            if (PhotonNetwork.networkingPeer.AvailableRegions != null)
            {
                Debug.LogWarning("List of available regions counts " + PhotonNetwork.networkingPeer.AvailableRegions.Count + ". First: " + PhotonNetwork.networkingPeer.AvailableRegions[0] + " \t Current Region: " + PhotonNetwork.networkingPeer.CloudRegion);
            }
            Debug.Log(roomName);
            // An invisible room stays out of lobby listings, so only clients using the same
            // roomName reach it.
            PhotonNetwork.JoinOrCreateRoom(roomName, new RoomOptions() { isVisible = false, maxPlayers = 2 }, null);
        }
    }


    public virtual void OnPhotonRandomJoinFailed()
    {
        if (this.enabled)
        {
            ConnectInUpdate = false;
        }
    }

    public void OnJoinedRoom()
    {
        if (enabled && invited && PhotonNetwork.isMasterClient)
        {
            Menu.instance.multiplayer.ShowOpponentDisconectedPopUp();
            Menu.instance.multiplayer.GetComponentInChildren<OnJoinInstantiate>().OnBack();
        }
    }
}
