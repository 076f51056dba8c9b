// Stand-in for the game's network layer (ZNet, ZNetPeer, ZRpc, ZPackage, ZNetView, ZDO, ZDOMan),
// in one process: peers are linked pairs, an rpc delivers to the other side's handler, and a view's
// rpc reaches every view of the same network object. The receiving side's ZNet is ZNet.instance
// while its handler runs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public enum ConnectionStatus { None, Connecting, Connected, ErrorVersion, ErrorDisconnected, ErrorConnectFailed, ErrorPassword, ErrorAlreadyConnected, ErrorBanned, ErrorFull }

    public static ZNet instance;
    private static ConnectionStatus m_connectionStatus = ConnectionStatus.None;

    public bool m_isServer;
    public readonly List<ZNetPeer> m_peers = new();

    public void Awake()
    {
        instance = this;
    }

    public bool IsServer() => m_isServer;
    public static ConnectionStatus GetConnectionStatus() => m_connectionStatus;

    public List<ZNetPeer> GetPeers() => m_peers;
    public ZNetPeer GetPeer(ZRpc rpc) => m_peers.FirstOrDefault(p => p.m_rpc == rpc);

    public void OnNewConnection(ZNetPeer peer)
    {
        m_peers.Add(peer);
        peer.m_rpc.m_znet = this;
    }

    public void Disconnect(ZNetPeer peer)
    {
        if (peer == null) return;
        m_peers.Remove(peer);
        peer.m_rpc.m_socket.Close();
        peer.m_rpc.m_remote?.m_socket.Close();
        if (!m_isServer) m_connectionStatus = ConnectionStatus.ErrorDisconnected;
    }

    /// <summary>The host's part: links two sides in this process, each with a peer for the other.</summary>
    public static (ZNetPeer onA, ZNetPeer onB) Link(ZNet a, string hostA, ZNet b, string hostB)
    {
        var rpcA = new ZRpc(new ZSocket(hostB)) { m_znet = a };
        var rpcB = new ZRpc(new ZSocket(hostA)) { m_znet = b };
        rpcA.m_remote = rpcB;
        rpcB.m_remote = rpcA;
        return (new ZNetPeer(rpcA), new ZNetPeer(rpcB));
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
    private bool m_connected = true;
    public ZSocket(string host) { m_host = host; }
    public string GetHostName() => m_host;
    public bool IsConnected() => m_connected;
    public void Close() => m_connected = false;
}

public class ZNetPeer
{
    public readonly ZRpc m_rpc;
    public readonly long m_uid;
    private static long s_nextUid = 1000;

    public ZNetPeer(ZRpc rpc)
    {
        m_rpc = rpc;
        m_uid = ++s_nextUid;
    }
}

public class ZRpc
{
    public readonly ISocket m_socket;
    internal ZRpc m_remote;
    internal ZNet m_znet;
    private readonly Dictionary<string, Action<ZRpc, object[]>> m_functions = new();
    private readonly List<(string method, object[] args)> m_inFlight = new();

    public ZRpc(ISocket socket) { m_socket = socket; }

    public void Register(string name, Action<ZRpc> f) => Register(name, (rpc, _) => f(rpc));
    public void Register<T>(string name, Action<ZRpc, T> f) => Register(name, (rpc, args) => f(rpc, (T)args[0]));

    /// <summary>A message that reached this side before its handler did is handled now, as it would arrive later over a network.</summary>
    private void Register(string name, Action<ZRpc, object[]> f)
    {
        m_functions[name] = f;
        foreach (var message in m_inFlight.Where(m => m.method == name).ToList())
        {
            m_inFlight.Remove(message);
            Receive(message.method, message.args);
        }
    }

    /// <summary>Delivers to the other side's handler of that name; nothing happens while the link is closed.</summary>
    public void Invoke(string method, params object[] parameters)
    {
        if (m_remote == null || !m_socket.IsConnected()) return;
        m_remote.Receive(method, parameters.Select(p => p is ZPackage pkg ? new ZPackage(pkg) : p).ToArray());
    }

    private void Receive(string method, object[] args)
    {
        if (!m_socket.IsConnected()) return;
        if (!m_functions.TryGetValue(method, out Action<ZRpc, object[]> handler))
        {
            m_inFlight.Add((method, args));
            return;
        }
        ZNet previous = ZNet.instance;
        ZNet.instance = m_znet ?? previous;
        try { handler(this, args); }
        finally { ZNet.instance = previous; }
    }
}

public class ZPackage
{
    private readonly List<object> m_values;
    private int m_read;

    public ZPackage() { m_values = new List<object>(); }
    internal ZPackage(ZPackage other) { m_values = new List<object>(other.m_values); }

    public void Write(string value) => m_values.Add(value);
    public string ReadString() => (string)m_values[m_read++];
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
