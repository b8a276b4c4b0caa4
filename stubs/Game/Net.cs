// Stand-in for the game's networking: the session, its peers, ZDOs and routed RPCs, all inside one
// process. Only this instance runs handlers; what goes to a remote peer is kept in a list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public string m_worldName = "";
    public readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();
    public readonly List<string> m_adminList = new List<string>();

    private void Awake() { instance = this; }

    // Routed calls arrive on the frame after they were sent, as over the network.
    private void Update() { ZRoutedRpc.instance?.Deliver(); }

    // This stand-in is always the listen server, so it has no server peer.
    public bool IsServer() => true;
    public bool IsDedicated() => false;
    public ZNetPeer GetServerPeer() => null;
    public ZNetPeer GetPeer(long uid) => m_peers.Find(p => p.m_uid == uid);
    public List<ZNetPeer> GetPeers() => m_peers;
    public bool IsAdmin(string hostName) => m_adminList.Contains(hostName);
    public bool LocalPlayerIsAdminOrHost() => true;
    public string GetWorldName() => m_worldName;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroy()
    {
        if (instance == this) instance = null;
        ZRoutedRpc.instance = null;
    }
}

public interface ISocket
{
    string GetHostName();
}

public class ZNetPeer
{
    public long m_uid;
    public ZDOID m_characterID;
    public long m_playerID;
    public string m_playerName = "";
    public ISocket m_socket;
    public Vector3 m_refPos;
}

public struct ZDOID
{
    public long UserID;
    public uint ID;
    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }
    public bool IsNone() => UserID == 0 && ID == 0;
}

public class ZDO
{
    private readonly Dictionary<int, long> _longs = new Dictionary<int, long>();
    private Vector3 _position;
    public long GetLong(int hash, long defaultValue) => _longs.TryGetValue(hash, out long v) ? v : defaultValue;
    public void Set(int hash, long value) => _longs[hash] = value;
    public Vector3 GetPosition() => _position;
    public void SetPosition(Vector3 position) => _position = position;
}

public static class ZDOVars
{
    /// <summary>
    /// The key is hashed with string.GetHashCode, which on modern .NET can differ from one run of
    /// the process to the next; the game hashes ZDO variable names with a stable hash that is the
    /// same in every run.
    /// </summary>
    public static readonly int s_playerID = "playerID".GetHashCode();
}

public class ZDOMan
{
    public static ZDOMan instance;
    internal static long s_sessionID;
    private readonly Dictionary<ZDOID, ZDO> _zdos = new Dictionary<ZDOID, ZDO>();
    private uint _next;

    public static long GetSessionID() => s_sessionID;
    public ZDO GetZDO(ZDOID id) => _zdos.TryGetValue(id, out ZDO z) ? z : null;

    public ZDO CreateNewZDO(long owner, out ZDOID id)
    {
        id = new ZDOID(owner, ++_next);
        return _zdos[id] = new ZDO();
    }
}

public class ZRoutedRpc
{
    public const long Everybody = 0L;
    public static ZRoutedRpc instance;
    private readonly Dictionary<string, Action<long, object[]>> _handlers = new Dictionary<string, Action<long, object[]>>();
    private List<(long Sender, string Method, object[] Args)> _queue = new List<(long, string, object[])>();
    // Calls sent to remote peers (or to everybody): nothing runs them here.
    public readonly List<(long Target, string Method, object[] Args)> m_remoteCalls = new List<(long, string, object[])>();

    public void Register<T>(string name, Action<long, T> handler) => _handlers[name] = (sender, args) => handler(sender, (T)args[0]);

    public void InvokeRoutedRPC(long target, string methodName, params object[] args)
    {
        long self = ZDOMan.GetSessionID();
        if (target == self || target == Everybody) Deliver(self, methodName, args);
        if (target != self) m_remoteCalls.Add((target, methodName, args));
    }

    // A call from a peer (or from this instance), run by its handler on the next frame.
    public void Deliver(long sender, string methodName, params object[] args)
    {
        object[] copy = Array.ConvertAll(args, a => a is ZPackage p ? new ZPackage(p.GetArray()) : a);
        _queue.Add((sender, methodName, copy));
    }

    internal void Deliver()
    {
        List<(long Sender, string Method, object[] Args)> now = _queue;
        _queue = new List<(long, string, object[])>();
        foreach (var call in now)
            if (_handlers.TryGetValue(call.Method, out Action<long, object[]> h)) h(call.Sender, call.Args);
    }
}

public class ZPackage
{
    private readonly MemoryStream _stream;
    private readonly BinaryWriter _writer;
    private readonly BinaryReader _reader;

    public ZPackage() : this(new byte[0]) { }

    public ZPackage(byte[] data)
    {
        _stream = new MemoryStream();
        _stream.Write(data, 0, data.Length);
        _stream.Position = 0;
        _writer = new BinaryWriter(_stream);
        _reader = new BinaryReader(_stream);
    }

    public void Write(int v) => _writer.Write(v);
    public void Write(long v) => _writer.Write(v);
    public void Write(float v) => _writer.Write(v);
    public void Write(bool v) => _writer.Write(v);
    public void Write(string v) => _writer.Write(v);
    public void Write(Vector3 v) { _writer.Write(v.x); _writer.Write(v.y); _writer.Write(v.z); }

    public int ReadInt() => _reader.ReadInt32();
    public long ReadLong() => _reader.ReadInt64();
    public float ReadSingle() => _reader.ReadSingle();
    public bool ReadBool() => _reader.ReadBoolean();
    public string ReadString() => _reader.ReadString();
    public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());

    public byte[] GetArray() => _stream.ToArray();
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    // An object made while a world runs gets its ZDO, owned by this instance; a prefab gets none.
    private void Awake()
    {
        m_zdo = ZDOMan.instance != null ? ZDOMan.instance.CreateNewZDO(ZDOMan.GetSessionID(), out _) : null;
    }

    public bool IsValid() => m_zdo != null;
    /// <summary>
    /// Here every view that has a ZDO counts as owned by this instance, whereas in the game a ZDO's
    /// owner can be another peer, and then IsOwner is false.
    /// </summary>
    public bool IsOwner() => IsValid();
}
