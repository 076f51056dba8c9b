// Stand-in for the game's network layer (ZNet, ZNetPeer, ZRpc, ZPackage, ZNetView, ZDO, ZDOMan):
// peers are the two ends of a link, in one process or across two (only framework types cross it:
// a method name and its arguments, a package as its bytes); an rpc delivers to the other end's
// handler once that end's connection is set up, and a view's rpc reaches every view of the same
// network object. The receiving side's ZNet is ZNet.instance while its handler runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public enum ConnectionStatus { None, Connecting, Connected, ErrorVersion, ErrorDisconnected, ErrorConnectFailed, ErrorPassword, ErrorAlreadyConnected, ErrorBanned, ErrorFull }

    public static ZNet instance;
    private static ConnectionStatus m_connectionStatus = ConnectionStatus.None;

    public bool m_isServer;
    public readonly List<ZNetPeer> m_peers = new();
    /// <summary>The server's admins, by their host names.</summary>
    public readonly List<string> m_adminList = new();

    public void Awake()
    {
        instance = this;
    }

    public bool IsServer() => m_isServer;
    public static ConnectionStatus GetConnectionStatus() => m_connectionStatus;

    public List<ZNetPeer> GetPeers() => m_peers;
    public ZNetPeer GetPeer(ZRpc rpc) => m_peers.FirstOrDefault(p => p.m_rpc == rpc);

    /// <summary>The client sends its peer info once its connection is set up; the server takes it.</summary>
    public void OnNewConnection(ZNetPeer peer)
    {
        m_peers.Add(peer);
        peer.m_rpc.m_znet = this;
        if (m_isServer)
        {
            peer.m_rpc.Register<ZPackage>("PeerInfo", RPC_PeerInfo);
        }
        else
        {
            var info = new ZPackage();
            info.Write(ZDOMan.GetSessionID());
            peer.m_rpc.Invoke("PeerInfo", info);
        }
        peer.m_rpc.SetUp();
    }

    /// <summary>The server has the client as a connected peer.</summary>
    private void RPC_PeerInfo(ZRpc rpc, ZPackage pkg)
    {
        GetPeer(rpc).m_uid = pkg.ReadLong();
    }

    /// <summary>A frame: a peer whose socket has closed is disconnected.</summary>
    public void Update()
    {
        foreach (ZNetPeer peer in m_peers.Where(p => !p.m_rpc.m_socket.IsConnected()).ToList()) Disconnect(peer);
    }

    public void Disconnect(ZNetPeer peer)
    {
        m_peers.Remove(peer);
        peer.m_rpc.m_socket.Close();
        if (!m_isServer) m_connectionStatus = ConnectionStatus.ErrorDisconnected;
    }

    /// <summary>
    /// The host's part: this side's end of a link to another side, in this process or another.
    /// <paramref name="remote"/> is the other end's <see cref="ZRpc.Receive"/>.
    /// </summary>
    public static ZNetPeer Connect(string remoteHost, Action<string, object[]> remote) =>
        new(new ZRpc(new ZSocket(remoteHost, () => remote(null, null)), remote));

    /// <summary>The host's part: links two sides in this process, each with a peer for the other.</summary>
    public static (ZNetPeer onA, ZNetPeer onB) Link(string hostA, string hostB)
    {
        ZNetPeer onB = null;
        ZNetPeer onA = Connect(hostB, (method, args) => onB.m_rpc.Receive(method, args));
        onB = Connect(hostA, onA.m_rpc.Receive);
        return (onA, onB);
    }
}

public interface ISocket
{
    string GetHostName();
    bool IsConnected();
    void Close();
}

public class ZSocket : ISocket
{
    private readonly string m_host;
    private readonly Action m_closeRemote;
    private bool m_connected = true;
    public ZSocket(string host, Action closeRemote) { m_host = host; m_closeRemote = closeRemote; }
    public string GetHostName() => m_host;
    public bool IsConnected() => m_connected;

    /// <summary>Closing one end closes the other.</summary>
    public void Close()
    {
        if (!m_connected) return;
        m_connected = false;
        m_closeRemote();
    }
}

public class ZNetPeer
{
    public readonly ZRpc m_rpc;
    /// <summary>The id from the peer's peer info; 0 until that has arrived.</summary>
    public long m_uid;

    public ZNetPeer(ZRpc rpc) { m_rpc = rpc; }
}

public class ZRpc
{
    public readonly ISocket m_socket;
    internal ZNet m_znet;
    private readonly Action<string, object[]> m_remote;
    private readonly Dictionary<string, Action<ZRpc, object[]>> m_functions = new();
    /// <summary>What arrived before this side's connection was set up; null once it is.</summary>
    private List<(string method, object[] args)> m_waiting = new();

    public ZRpc(ISocket socket, Action<string, object[]> remote) { m_socket = socket; m_remote = remote; }

    public void Register(string name, Action<ZRpc> f) => m_functions[name] = (rpc, _) => f(rpc);
    public void Register<T>(string name, Action<ZRpc, T> f) => m_functions[name] = (rpc, args) => f(rpc, (T)args[0]);

    /// <summary>Sends to the other end, a package as its bytes; nothing goes while the socket is closed.</summary>
    public void Invoke(string method, params object[] parameters)
    {
        if (m_socket.IsConnected()) m_remote(method, parameters.Select(p => p is ZPackage pkg ? pkg.GetArray() : p).ToArray());
    }

    /// <summary>
    /// A message from the other end (a null method: its socket closed). It waits until this side's
    /// connection is set up; then its handler, if this side has one, runs.
    /// </summary>
    public void Receive(string method, object[] args)
    {
        if (!m_socket.IsConnected()) return;
        if (method == null)
        {
            m_socket.Close();
            return;
        }
        if (m_waiting != null)
        {
            m_waiting.Add((method, args));
            return;
        }
        if (!m_functions.TryGetValue(method, out Action<ZRpc, object[]> handler)) return;
        ZNet previous = ZNet.instance;
        ZNet.instance = m_znet;
        try { handler(this, args.Select(a => a is byte[] bytes ? new ZPackage(bytes) : a).ToArray()); }
        finally { ZNet.instance = previous; }
    }

    /// <summary>The end of OnNewConnection: what arrived before is handled now.</summary>
    internal void SetUp()
    {
        List<(string method, object[] args)> waiting = m_waiting;
        m_waiting = null;
        foreach ((string method, object[] args) in waiting) Receive(method, args);
    }
}

public class ZPackage
{
    private readonly MemoryStream m_stream;
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage() : this(Array.Empty<byte>())
    {
    }

    public ZPackage(byte[] data)
    {
        m_stream = new MemoryStream();
        m_stream.Write(data);
        m_stream.Position = 0;
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public byte[] GetArray() => m_stream.ToArray();
    public void Write(string value) => m_writer.Write(value);
    public void Write(long value) => m_writer.Write(value);
    public void Write(int value) => m_writer.Write(value);
    public void Write(bool value) => m_writer.Write(value);
    public string ReadString() => m_reader.ReadString();
    public long ReadLong() => m_reader.ReadInt64();
    public int ReadInt() => m_reader.ReadInt32();
    public bool ReadBool() => m_reader.ReadBoolean();
}

public struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = new(0, 0);
    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }
    public long UserID { get; }
    public uint ID { get; }
    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(UserID, ID);
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
}

public static class ZDOVars
{
    public static readonly int s_leftItem = "LeftItem".GetStableHashCode();
    public static readonly int s_rightItem = "RightItem".GetStableHashCode();
}

public class ZDOMan
{
    /// <summary>This process's session; a test may act as another peer by changing it.</summary>
    public static long s_sessionID = 1;
    private static uint s_nextId;

    public static long GetSessionID() => s_sessionID;
    internal static ZDOID NewID() => new(s_sessionID, ++s_nextId);
}

public class ZDO
{
    public ZDOID m_uid;
    private long m_owner;
    private readonly Dictionary<int, object> m_values = new();

    public ZDO(ZDOID uid, long owner)
    {
        m_uid = uid;
        m_owner = owner;
    }

    public long GetOwner() => m_owner;
    public bool IsOwner() => m_owner == ZDOMan.GetSessionID();
    public void SetOwner(long uid) => m_owner = uid;

    public void Set(string name, string value) => m_values[name.GetStableHashCode()] = value;
    public void Set(string name, int value) => m_values[name.GetStableHashCode()] = value;
    public void Set(int hash, int value) => m_values[hash] = value;
    public string GetString(string name, string defaultValue = "") => m_values.TryGetValue(name.GetStableHashCode(), out object v) && v is string s ? s : defaultValue;
    public int GetInt(string name, int defaultValue = 0) => GetInt(name.GetStableHashCode(), defaultValue);
    public int GetInt(int hash, int defaultValue = 0) => m_values.TryGetValue(hash, out object v) && v is int i ? i : defaultValue;
}

public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0;
    private static readonly List<ZNetView> s_views = new();

    /// <summary>Set before a copy wakes to make it a view of an existing network object (a remote peer's copy).</summary>
    public static ZDO s_useZDO;

    private ZDO m_zdo;
    private readonly Dictionary<string, Action<long, object[]>> m_functions = new();

    public void Awake()
    {
        m_zdo = s_useZDO ?? new ZDO(ZDOMan.NewID(), ZDOMan.GetSessionID());
        s_useZDO = null;
        s_views.Add(this);
    }

    public bool IsValid() => m_zdo != null && this != null;
    public bool IsOwner() => IsValid() && m_zdo.IsOwner();
    public ZDO GetZDO() => m_zdo;

    public void Register(string name, Action<long> f) => m_functions[name] = (sender, _) => f(sender);
    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = (sender, a) => f(sender, (T)a[0]);
    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions[name] = (sender, a) => f(sender, (T)a[0], (U)a[1]);

    /// <summary>Runs the handler on every live view of this network object, or only on the target peer's (its owner's).</summary>
    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        long sender = ZDOMan.GetSessionID();
        foreach (ZNetView view in s_views.Where(v => v != null && v.m_zdo != null && v.m_zdo.m_uid == m_zdo.m_uid).ToList())
        {
            if (targetID != Everybody && view.m_zdo.GetOwner() != targetID) continue;
            if (view.m_functions.TryGetValue(method, out Action<long, object[]> handler)) handler(sender, parameters);
        }
    }

    public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(m_zdo.GetOwner(), method, parameters);
}
