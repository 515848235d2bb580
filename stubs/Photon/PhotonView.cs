// Stand-in for Photon PUN's PhotonView and the stream and message info it hands to OnPhotonSerializeView.
using System.Collections.Generic;
using UnityEngine;

public class PhotonView : MonoBehaviour
{
    // The player whose object this is; none for an object owned by the room, which the master client controls.
    internal PhotonPlayer owner;

    public bool isMine
    {
        get { return owner == null ? PhotonNetwork.isMasterClient : owner == PhotonNetwork.player; }
    }

    public static PhotonView Get(Component component)
    {
        return component.GetComponent<PhotonView>();
    }
}

public class PhotonStream
{
    bool writing;
    internal List<object> values;
    int next;

    public PhotonStream(bool writing, List<object> values)
    {
        this.writing = writing;
        this.values = values;
    }

    public bool isWriting
    {
        get { return writing; }
    }

    public void SendNext(object obj)
    {
        values.Add(obj);
    }

    public object ReceiveNext()
    {
        return values[next++];
    }
}

public class PhotonMessageInfo
{
}
