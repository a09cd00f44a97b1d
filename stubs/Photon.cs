// Stand-in for Photon Unity Networking (the classic API) and its cloud: not Photon.
// An in-process cloud for the run's phones. Operations act at once in the cloud; what a phone hears is
// delivered at the start of its next frame. Only the members that src/ calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public partial class Phone
    {
        public readonly PhotonClient Photon = new PhotonClient();

        partial void Deliver()
        {
            var heard = Photon.Inbox.ToList();
            Photon.Inbox.Clear();
            foreach (var a in heard)
                a();
        }

        /// <summary>Each view that is mine writes its OnPhotonSerializeView, and the others read it.</summary>
        partial void Serialize()
        {
            if (Photon.Room == null)
                return;
            foreach (var view in Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<PhotonView>()).Where(v => v != null && v.isMine))
            {
                var stream = new PhotonStream { isWriting = true };
                view.Serialize(stream);
                var id = view.viewID;
                if (stream.values.Count > 0)
                    Photon.ToOthers(() => PhotonView.Find(id)?.Serialize(new PhotonStream { values = stream.values.ToList() }));
            }
        }
    }
}

/// <summary>One phone's connection to the cloud.</summary>
public class PhotonClient
{
    public static Dictionary<string, Room> Rooms = new Dictionary<string, Room>();
    public static int LastId;
    public readonly List<Action> Inbox = new List<Action>();
    public readonly PhotonPlayer Player = new PhotonPlayer { ID = ++LastId };
    public bool Connected, InLobby, AutoJoinLobby = true, SyncScene;
    public Room Room;
    /// <summary>The players of the room as this phone has heard of them.</summary>
    public List<PhotonClient> Known = new List<PhotonClient>();

    public PhotonClient() => Player.Client = this;

    public void Tell(string callback, params object[] args) => Inbox.Add(() => Phone.Current.Broadcast(callback, args));

    public void ToOthers(Action action)
    {
        foreach (var p in Room.Players.Where(p => p != this))
            p.Inbox.Add(action);
    }

    public void JoinLobby()
    {
        InLobby = true;
        Tell("OnJoinedLobby");
    }

    public void Join(Room room)
    {
        InLobby = false;
        Room = room;
        ToOthers(() => Phone.Current.Photon.Known.Add(this));
        room.Players.Add(this);
        Known = room.Players.ToList();
        room.Master ??= this;
        Tell("OnJoinedRoom");
        Inbox.AddRange(room.Buffer);
    }

    public void Leave()
    {
        var room = Room;
        ToOthers(() => Phone.Current.Photon.Known.Remove(this));
        Room = null;
        room.Players.Remove(this);
        if (room.Players.Count == 0)
        {
            Rooms.Remove(room.Name);
            return;
        }
        TellAll(room, "OnPhotonPlayerDisconnected", Player);
        if (room.Master == this)
        {
            room.Master = room.Players[0];
            TellAll(room, "OnMasterClientSwitched", room.Master.Player);
        }
    }

    public static void TellAll(Room room, string callback, PhotonPlayer player)
    {
        foreach (var p in room.Players)
            p.Tell(callback, player);
    }
}

public class PhotonPlayer
{
    public int ID;
    public string NickName = "";
    internal PhotonClient Client;
}

public class Room
{
    public string Name;
    public bool IsOpen = true;
    public bool IsVisible = true;
    public byte MaxPlayers;
    internal PhotonClient Master;
    internal readonly List<PhotonClient> Players = new List<PhotonClient>();
    /// <summary>The buffered calls, for the phones that join later.</summary>
    internal readonly List<Action> Buffer = new List<Action>();
    /// <summary>
    /// PUN counts the players of this room. This stub instead counts the players the current phone
    /// has heard of, in whatever room that phone is in.
    /// </summary>
    public int PlayerCount => PhotonNetwork.Client.Known.Count;
}

public class RoomOptions
{
    public bool IsOpen = true;
    public bool IsVisible = true;
    public byte MaxPlayers;
}

public class TypedLobby { }

public enum PhotonTargets { All, Others, AllBuffered, OthersBuffered }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class PhotonMessageInfo { }

public class PhotonStream
{
    public bool isWriting;
    internal List<object> values = new List<object>();
    public void SendNext(object value) => values.Add(value);

    public object ReceiveNext()
    {
        var v = values[0];
        values.RemoveAt(0);
        return v;
    }
}

public class PhotonView : MonoBehaviour
{
    public int viewID;
    /// <summary>The owner's player id; 0 for an object of the scene or the room, which is the master's.</summary>
    public int ownerId;
    public bool isMine => ownerId == 0 ? PhotonNetwork.isMasterClient : ownerId == PhotonNetwork.player.ID;

    internal static PhotonView Find(int id) =>
        Phone.Current.Objects.Select(o => o.GetComponent<PhotonView>()).FirstOrDefault(v => v != null && v.viewID == id);

    internal void Serialize(PhotonStream stream) => gameObject.Send("OnPhotonSerializeView", stream, new PhotonMessageInfo());

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        var id = viewID;
        void Call()
        {
            foreach (var b in Find(id)?.GetComponents<MonoBehaviour>() ?? new MonoBehaviour[0])
                b.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == methodName && m.IsDefined(typeof(PunRPC)))?.Invoke(b, parameters);
        }
        var client = PhotonNetwork.Client;
        if (target == PhotonTargets.All || target == PhotonTargets.AllBuffered)
            Call();
        if (client.Room == null)
            return;
        client.ToOthers(Call);
        if (target == PhotonTargets.AllBuffered || target == PhotonTargets.OthersBuffered)
            client.Room.Buffer.Add(Call);
    }
}

public static class PhotonNetwork
{
    internal static PhotonClient Client => Phone.Current.Photon;
    public static PhotonPlayer player => Client.Player;
    public static Room room => Client.Room;
    public static bool inRoom => Client.Room != null;
    public static bool insideLobby => Client.InLobby;
    public static bool isMasterClient => inRoom && room.Master == Client;
    public static bool isNonMasterClientInRoom => inRoom && !isMasterClient;
    public static PhotonPlayer[] otherPlayers =>
        inRoom ? Client.Known.Where(p => p != Client).Select(p => p.Player).ToArray() : new PhotonPlayer[0];

    public static bool autoJoinLobby
    {
        get => Client.AutoJoinLobby;
        set => Client.AutoJoinLobby = value;
    }

    public static bool automaticallySyncScene
    {
        get => Client.SyncScene;
        set => Client.SyncScene = value;
    }

    /// <summary>Connects at once; the lobby is joined when the phone hears it, if autoJoinLobby is set then.</summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        var c = Client;
        if (c.Connected)
            return false;
        c.Connected = true;
        c.Inbox.Add(() =>
        {
            if (c.AutoJoinLobby)
                c.JoinLobby();
        });
        return true;
    }

    public static void Disconnect()
    {
        if (inRoom)
            Client.Leave();
        Client.Connected = false;
        Client.InLobby = false;
    }

    public static bool JoinLobby()
    {
        Client.JoinLobby();
        return true;
    }

    public static bool JoinRandomRoom()
    {
        var open = PhotonClient.Rooms.Values.FirstOrDefault(r => r.IsOpen && r.IsVisible && (r.MaxPlayers == 0 || r.Players.Count < r.MaxPlayers));
        if (open == null)
            Client.Tell("OnPhotonRandomJoinFailed");
        else
            Client.Join(open);
        return true;
    }

    /// <summary>
    /// typedLobby is ignored here; PUN creates the room in that lobby.
    /// </summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        var room = new Room
        {
            Name = roomName ?? "Room" + ++PhotonClient.LastId,
            IsOpen = roomOptions.IsOpen,
            IsVisible = roomOptions.IsVisible,
            MaxPlayers = roomOptions.MaxPlayers
        };
        PhotonClient.Rooms[room.Name] = room;
        Client.Join(room);
        return true;
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (PhotonClient.Rooms.TryGetValue(roomName, out var room))
            Client.Join(room);
        else
            CreateRoom(roomName, roomOptions, typedLobby);
        return true;
    }

    /// <summary>Leaves the room; once the phone hears it, the lobby is joined if autoJoinLobby is set then.</summary>
    public static bool LeaveRoom()
    {
        var c = Client;
        if (!inRoom)
            return false;
        c.Leave();
        c.Tell("OnLeftRoom");
        c.Inbox.Add(() =>
        {
            if (c.AutoJoinLobby && c.Connected)
                c.JoinLobby();
        });
        return true;
    }

    public static void SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        room.Master = masterClientPlayer.Client;
        PhotonClient.TellAll(room, "OnMasterClientSwitched", masterClientPlayer);
    }

    public static void LoadLevel(string levelName)
    {
        SceneManager.LoadScene(levelName);
        if (inRoom)
            Client.ToOthers(() =>
            {
                if (automaticallySyncScene)
                    SceneManager.LoadScene(levelName);
            });
    }

    /// <summary>
    /// The body is empty here because operations act at once. In PUN this sends the queued
    /// operations without waiting for the next service call.
    /// </summary>
    public static void SendOutgoingCommands() { }

    /// <summary>
    /// group is ignored here; PUN makes it the new object's interest group.
    /// </summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group) =>
        Spawn(prefabName, position, rotation, player.ID);

    /// <summary>
    /// data is dropped here; PUN hands it to the new object's PhotonView as its instantiation data.
    /// </summary>
    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data) =>
        Spawn(prefabName, position, rotation, 0);

    static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int owner)
    {
        var id = ++PhotonClient.LastId;
        GameObject Make()
        {
            var go = Resources.Prefabs[prefabName]();
            go.name = prefabName + "(Clone)";
            go.transform.position = position;
            go.transform.rotation = rotation;
            var view = go.GetComponent<PhotonView>();
            view.viewID = id;
            view.ownerId = owner;
            return go;
        }
        if (inRoom)
            Client.ToOthers(() => Make());
        return Make();
    }
}
