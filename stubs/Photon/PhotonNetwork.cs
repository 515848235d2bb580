// Stand-in for Photon PUN's PhotonNetwork: the rooms run in this process, answers come frame by frame, and a second player can be let in by the host.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum PeerState
{
    PeerCreated,
    Connecting,
    Authenticating,
    ConnectedToMaster,
    JoinedLobby,
    Joining,
    Joined,
    Leaving,
    ConnectingToMaster,
    Disconnecting,
    Disconnected
}

public class PhotonPlayer
{
    public int ID { get; private set; }

    internal PhotonPlayer(int id)
    {
        ID = id;
    }
}

public class RoomOptions
{
    public bool isVisible = true;
    // 0 means no limit.
    public int maxPlayers;
}

public class TypedLobby
{
}

public class NetworkingPeer
{
    // There is no region list and no region without the cloud.
    public List<string> AvailableRegions { get { return null; } }
    public string CloudRegion { get { return null; } }
}

// Runs the queued network steps and the opponent's updates once a frame.
internal class PhotonHandler : MonoBehaviour
{
    void Update()
    {
        PhotonNetwork.HandlerUpdate(this);
    }
}

public static class PhotonNetwork
{
    class Room
    {
        public string name;
        public string version;
        public bool isVisible;
        public int maxPlayers;
        public List<PhotonPlayer> players = new List<PhotonPlayer>();
        public PhotonPlayer master;
    }

    static readonly PhotonPlayer localPlayer = new PhotonPlayer(1);
    static readonly PhotonPlayer opponent = new PhotonPlayer(2);
    static readonly NetworkingPeer peer = new NetworkingPeer();
    const float sendInterval = 0.1f;

    static List<Room> rooms = new List<Room>();
    static Queue<IEnumerator> queue = new Queue<IEnumerator>();
    static IEnumerator current;
    static bool stateChanged;
    static PhotonHandler handler;
    static string gameVersion;
    static Room room;
    static Room opponentRoom;
    // Views this client made in its current room; its first object there is its avatar.
    static List<PhotonView> views = new List<PhotonView>();
    static string firstPrefab;
    static GameObject avatar;
    static GameObject opponentAvatar;
    static float sendTimer;

    static PhotonNetwork()
    {
        Reset();
    }

    public static bool autoJoinLobby { get; set; }
    public static bool connected { get; private set; }
    public static bool insideLobby { get; private set; }
    public static PeerState connectionStateDetailed { get; private set; }

    public static bool inRoom
    {
        get { return room != null; }
    }

    public static bool isMasterClient
    {
        get { return room != null && room.master == localPlayer; }
    }

    public static PhotonPlayer player
    {
        get { return localPlayer; }
    }

    public static PhotonPlayer[] playerList
    {
        get { return room != null ? room.players.ToArray() : new PhotonPlayer[0]; }
    }

    public static NetworkingPeer networkingPeer
    {
        get { return peer; }
    }

    public static void ConnectUsingSettings(string version)
    {
        Enqueue(ConnectSteps(version));
    }

    public static void JoinRandomRoom()
    {
        Enqueue(JoinRandomSteps());
    }

    public static void CreateRoom(string roomName, RoomOptions options, TypedLobby lobby)
    {
        Enqueue(CreateSteps(roomName, options));
    }

    public static void JoinOrCreateRoom(string roomName, RoomOptions options, TypedLobby lobby)
    {
        Enqueue(JoinOrCreateSteps(roomName, options));
    }

    public static void LeaveRoom()
    {
        Enqueue(LeaveRoomSteps());
    }

    public static void LeaveLobby()
    {
        Enqueue(LeaveLobbySteps());
    }

    public static void Disconnect()
    {
        Enqueue(DisconnectSteps());
    }

    /// <summary>
    /// The group is ignored here, and so is data in the overload below; in PUN that data reaches
    /// the new object's PhotonView as instantiationData.
    /// </summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group)
    {
        return Spawn(prefabName, position, rotation, localPlayer);
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        return Spawn(prefabName, position, rotation, localPlayer);
    }

    /// <summary>
    /// Any client may call this here; PUN refuses the call and returns null unless the caller is
    /// the master client.
    /// </summary>
    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        // A view without an owner belongs to the room, so it is the master client's.
        return Spawn(prefabName, position, rotation, null);
    }

    /// <summary>
    /// Only the local copy is destroyed, with no ownership check. PUN's Destroy removes the object
    /// on every client in the room and refuses objects this client may not destroy.
    /// </summary>
    public static void Destroy(GameObject go)
    {
        UnityEngine.Object.Destroy(go);
    }

    // Host: lets the second player into this client's room.
    public static void OpponentJoins()
    {
        if (room == null)
        {
            Debug.LogWarning("Opponent can't join: this client is in no room.");
            return;
        }
        if (opponentRoom == room)
        {
            Debug.LogWarning("Opponent is already in the room.");
            return;
        }
        if (!HasPlace(room))
        {
            Debug.LogWarning("Opponent can't join: the room is full.");
            return;
        }
        if (opponentRoom != null)
        {
            RemovePlayer(opponentRoom, opponent);
        }
        EnsureHandler();
        // No OnPhotonPlayerConnected message is sent here, whereas PUN sends one to the clients in
        // the room when a player joins.
        room.players.Add(opponent);
        opponentRoom = room;
        sendTimer = sendInterval;
        if (firstPrefab != null)
        {
            SpawnOpponentAvatar();
        }
    }

    // Host: takes the second player out of its room again.
    public static void OpponentLeaves()
    {
        if (opponentRoom == null)
        {
            Debug.LogWarning("There is no opponent to leave.");
            return;
        }
        // No OnPhotonPlayerDisconnected message is sent, which PUN sends to the clients left in
        // the room.
        RemovePlayer(opponentRoom, opponent);
        opponentRoom = null;
        DestroyOpponentAvatar();
    }

    public static void Reset()
    {
        rooms.Clear();
        queue.Clear();
        current = null;
        stateChanged = false;
        handler = null;
        gameVersion = null;
        room = null;
        opponentRoom = null;
        views.Clear();
        firstPrefab = null;
        avatar = null;
        opponentAvatar = null;
        sendTimer = 0f;
        autoJoinLobby = true;
        connected = false;
        insideLobby = false;
        connectionStateDetailed = PeerState.PeerCreated;
    }

    internal static void HandlerUpdate(PhotonHandler caller)
    {
        if (!ReferenceEquals(caller, handler))
        {
            return;
        }
        // One state a frame; a step that is refused sets none, so the next one starts at once.
        stateChanged = false;
        while (!stateChanged)
        {
            if (current == null)
            {
                if (queue.Count == 0)
                {
                    break;
                }
                current = queue.Dequeue();
            }
            IEnumerator step = current;
            if (!step.MoveNext() && current == step)
            {
                current = null;
            }
        }

        if (room != null && opponentRoom == room)
        {
            sendTimer -= Time.deltaTime;
            if (sendTimer <= 0f)
            {
                sendTimer += sendInterval;
                if (sendTimer <= 0f)
                {
                    sendTimer = sendInterval;
                }
                SerializeViews();
            }
        }
    }

    static void Enqueue(IEnumerator steps)
    {
        EnsureHandler();
        queue.Enqueue(steps);
    }

    static void EnsureHandler()
    {
        if (handler == null)
        {
            handler = new GameObject("PhotonMono").AddComponent<PhotonHandler>();
        }
    }

    static void SetState(PeerState state)
    {
        connectionStateDetailed = state;
        stateChanged = true;
    }

    static void SendToAll(string message)
    {
        foreach (GameObject go in GameObject.all.ToArray())
        {
            if (go.activeInHierarchy)
            {
                go.SendMessage(message, null, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    static IEnumerator ConnectSteps(string version)
    {
        if (connected)
        {
            Debug.LogWarning("ConnectUsingSettings: already connected.");
            yield break;
        }
        gameVersion = version;
        SetState(PeerState.Connecting);
        yield return null;
        SetState(PeerState.Authenticating);
        yield return null;
        SetState(PeerState.ConnectedToMaster);
        connected = true;
        if (autoJoinLobby)
        {
            yield return null;
            SetState(PeerState.JoinedLobby);
            insideLobby = true;
        }
        // Sent even when the lobby was joined. PUN calls OnConnectedToMaster only when
        // autoJoinLobby is false, and OnJoinedLobby otherwise; this stub never sends
        // OnJoinedLobby.
        SendToAll("OnConnectedToMaster");
    }

    static IEnumerator JoinRandomSteps()
    {
        if (!CanJoin("JoinRandomRoom"))
        {
            yield break;
        }
        SetState(PeerState.Joining);
        yield return null;
        Room found = rooms.Find(r => r.isVisible && r.version == gameVersion && HasPlace(r));
        if (found == null)
        {
            SetState(insideLobby ? PeerState.JoinedLobby : PeerState.ConnectedToMaster);
            SendToAll("OnPhotonRandomJoinFailed");
            yield break;
        }
        Enter(found);
    }

    static IEnumerator CreateSteps(string roomName, RoomOptions options)
    {
        if (!CanJoin("CreateRoom"))
        {
            yield break;
        }
        SetState(PeerState.Joining);
        yield return null;
        if (roomName != null && FindRoom(roomName) != null)
        {
            // No OnPhotonCreateRoomFailed is sent, which PUN calls when the room name is taken.
            Debug.LogError("CreateRoom: a room named " + roomName + " already exists.");
            SetState(insideLobby ? PeerState.JoinedLobby : PeerState.ConnectedToMaster);
            yield break;
        }
        Enter(NewRoom(roomName ?? Guid.NewGuid().ToString(), options));
    }

    static IEnumerator JoinOrCreateSteps(string roomName, RoomOptions options)
    {
        if (!CanJoin("JoinOrCreateRoom"))
        {
            yield break;
        }
        SetState(PeerState.Joining);
        yield return null;
        Room found = FindRoom(roomName);
        if (found != null && !HasPlace(found))
        {
            // No OnPhotonJoinRoomFailed is sent, which PUN calls when joining fails.
            Debug.LogError("JoinOrCreateRoom: room " + roomName + " is full.");
            SetState(insideLobby ? PeerState.JoinedLobby : PeerState.ConnectedToMaster);
            yield break;
        }
        Enter(found ?? NewRoom(roomName, options));
    }

    static IEnumerator LeaveRoomSteps()
    {
        if (room == null)
        {
            Debug.LogWarning("LeaveRoom: not in a room.");
            yield break;
        }
        SetState(PeerState.Leaving);
        // No OnLeftRoom is sent here; PUN calls it once the room is left.
        LeaveCurrentRoom();
        yield return null;
        SetState(PeerState.ConnectingToMaster);
        yield return null;
        SetState(PeerState.ConnectedToMaster);
        if (autoJoinLobby)
        {
            yield return null;
            SetState(PeerState.JoinedLobby);
            insideLobby = true;
        }
    }

    static IEnumerator LeaveLobbySteps()
    {
        if (!insideLobby)
        {
            Debug.LogWarning("LeaveLobby: not in the lobby.");
            yield break;
        }
        SetState(PeerState.ConnectedToMaster);
        insideLobby = false;
    }

    static IEnumerator DisconnectSteps()
    {
        if (!connected)
        {
            Debug.LogWarning("Disconnect: not connected.");
            yield break;
        }
        SetState(PeerState.Disconnecting);
        if (room != null)
        {
            LeaveCurrentRoom();
        }
        insideLobby = false;
        yield return null;
        SetState(PeerState.Disconnected);
        // No OnDisconnectedFromPhoton is sent, which PUN calls after a disconnect.
        connected = false;
    }

    static bool CanJoin(string operation)
    {
        if (!connected)
        {
            Debug.LogError(operation + ": not connected.");
            return false;
        }
        if (room != null)
        {
            Debug.LogError(operation + ": already in a room.");
            return false;
        }
        return true;
    }

    static bool HasPlace(Room r)
    {
        return r.maxPlayers <= 0 || r.players.Count < r.maxPlayers;
    }

    static Room FindRoom(string roomName)
    {
        return rooms.Find(r => r.name == roomName && r.version == gameVersion);
    }

    static Room NewRoom(string roomName, RoomOptions options)
    {
        if (options == null)
        {
            options = new RoomOptions();
        }
        Room r = new Room() { name = roomName, version = gameVersion, isVisible = options.isVisible, maxPlayers = options.maxPlayers, master = localPlayer };
        rooms.Add(r);
        return r;
    }

    static void Enter(Room r)
    {
        r.players.Add(localPlayer);
        room = r;
        insideLobby = false;
        if (opponentRoom == r)
        {
            sendTimer = sendInterval;
        }
        SetState(PeerState.Joined);
        // A creator gets only OnJoinedRoom here; PUN calls OnCreatedRoom before OnJoinedRoom for
        // the client that made the room.
        SendToAll("OnJoinedRoom");
    }

    static void LeaveCurrentRoom()
    {
        RemovePlayer(room, localPlayer);
        room = null;
        views.Clear();
        firstPrefab = null;
        avatar = null;
        // This client no longer sees what the others have in the room.
        DestroyOpponentAvatar();
    }

    static void RemovePlayer(Room r, PhotonPlayer p)
    {
        r.players.Remove(p);
        if (r.players.Count == 0)
        {
            rooms.Remove(r);
        }
        else if (r.master == p)
        {
            r.master = r.players[0];
        }
    }

    static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, PhotonPlayer owner)
    {
        if (room == null)
        {
            Debug.LogError("PhotonNetwork.Instantiate " + prefabName + ": not in a room.");
            return null;
        }
        GameObject prefab = Resources.Load(prefabName) as GameObject;
        if (prefab == null)
        {
            Debug.LogError("PhotonNetwork.Instantiate: no prefab named " + prefabName + ".");
            return null;
        }
        GameObject go = UnityEngine.Object.Instantiate<GameObject>(prefab, position, rotation);
        views.Add(AttachView(go, owner));
        if (firstPrefab == null)
        {
            firstPrefab = prefabName;
            avatar = go;
            if (opponentRoom == room)
            {
                SpawnOpponentAvatar();
            }
        }
        return go;
    }

    static PhotonView AttachView(GameObject go, PhotonPlayer owner)
    {
        PhotonView view = go.GetComponent<PhotonView>();
        if (view == null)
        {
            view = go.AddComponent<PhotonView>();
        }
        view.owner = owner;
        return view;
    }

    static void SpawnOpponentAvatar()
    {
        GameObject prefab = Resources.Load(firstPrefab) as GameObject;
        if (prefab == null)
        {
            return;
        }
        opponentAvatar = UnityEngine.Object.Instantiate<GameObject>(prefab);
        AttachView(opponentAvatar, opponent);
    }

    static void DestroyOpponentAvatar()
    {
        if (opponentAvatar != null)
        {
            UnityEngine.Object.Destroy(opponentAvatar);
        }
        opponentAvatar = null;
    }

    // Writes every view this client owns; what its avatar wrote is read by the opponent's avatar.
    static void SerializeViews()
    {
        PhotonMessageInfo info = new PhotonMessageInfo();
        List<MonoBehaviour> writers = new List<MonoBehaviour>();
        List<PhotonStream> written = new List<PhotonStream>();
        views.RemoveAll(v => v == null);
        foreach (PhotonView view in views.ToArray())
        {
            if (!view.isMine)
            {
                continue;
            }
            bool isAvatar = view.gameObject == avatar;
            foreach (MonoBehaviour b in view.gameObject.GetComponents<MonoBehaviour>())
            {
                // An object is observed from its first frame on, once its Start has run.
                if (!b.started)
                {
                    continue;
                }
                PhotonStream stream = new PhotonStream(true, new List<object>());
                // Every started component on the object is called. PUN calls OnPhotonSerializeView
                // only on the components the PhotonView lists as observed.
                if (Engine.Call(b, "OnPhotonSerializeView", stream, info) && isAvatar)
                {
                    writers.Add(b);
                    written.Add(stream);
                }
            }
        }
        if (avatar == null || opponentAvatar == null)
        {
            return;
        }
        List<MonoBehaviour> readers = new List<MonoBehaviour>(opponentAvatar.GetComponents<MonoBehaviour>());
        for (int i = 0; i < writers.Count; i++)
        {
            Type type = writers[i].GetType();
            MonoBehaviour reader = readers.Find(r => r.GetType() == type);
            if (reader == null)
            {
                continue;
            }
            readers.Remove(reader);
            Engine.Call(reader, "OnPhotonSerializeView", new PhotonStream(false, written[i].values), info);
        }
    }
}
