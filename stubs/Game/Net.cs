// Stand-in for the game's network layer (not rebuilt, plain): ZNet with the world clock and its
// peers, ZDOs, ZNetView, the scene's prefab registry (ZNetScene), ZPackage and routed RPCs. Several
// ZNet instances can live in one process (a server and a client): each has its own routed RPCs, and
// messages between them go through a queue that the receiver empties on its own frame.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>A hash that is the same on every run and machine (string.GetHashCode is not).</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int hash = 5381;
            foreach (char c in str) hash = hash * 33 ^ c;
            return hash;
        }
    }
}

public static class ZDOVars
{
    public static readonly int s_content = "content".GetStableHashCode();
    public static readonly int s_startTime = "startTime".GetStableHashCode();
}

public struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = default;
    public long UserID;
    public uint ID;

    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }

    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => UserID.GetHashCode() ^ (int)ID;
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
    public override string ToString() => UserID + ":" + ID;
}

public class ZDO
{
    private static uint s_next;
    private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
    private int m_prefab;
    private long m_owner;
    public ZDOID m_uid;

    public ZDO(int prefab, long owner)
    {
        m_prefab = prefab;
        m_owner = owner;
        m_uid = new ZDOID(owner, ++s_next);
    }

    public int GetPrefab() => m_prefab;
    public void SetOwner(long uid) => m_owner = uid;
    public bool IsOwner() => m_owner == (ZNet.instance != null ? ZNet.instance.GetUID() : 0);

    private T Get<T>(int hash, T defaultValue) => m_values.TryGetValue(hash, out object v) && v is T t ? t : defaultValue;

    public void Set(string name, int value) => m_values[name.GetStableHashCode()] = value;
    public void Set(string name, float value) => m_values[name.GetStableHashCode()] = value;
    public void Set(string name, long value) => m_values[name.GetStableHashCode()] = value;
    public void Set(string name, string value) => m_values[name.GetStableHashCode()] = value;
    public void Set(int hash, int value) => m_values[hash] = value;
    public void Set(int hash, float value) => m_values[hash] = value;
    public void Set(int hash, long value) => m_values[hash] = value;
    public void Set(int hash, string value) => m_values[hash] = value;

    public int GetInt(string name, int defaultValue = 0) => Get(name.GetStableHashCode(), defaultValue);
    public int GetInt(int hash, int defaultValue = 0) => Get(hash, defaultValue);
    public long GetLong(string name, long defaultValue = 0) => Get(name.GetStableHashCode(), defaultValue);
    public long GetLong(int hash, long defaultValue = 0) => Get(hash, defaultValue);
    public string GetString(string name, string defaultValue = "") => Get(name.GetStableHashCode(), defaultValue);
    public string GetString(int hash, string defaultValue = "") => Get(hash, defaultValue);
}

public class ZPackage
{
    private MemoryStream m_stream = new MemoryStream();
    private BinaryWriter m_writer;
    private BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public ZPackage(byte[] data) : this()
    {
        m_writer.Write(data);
        m_stream.Position = 0;
    }

    public void Write(int value) => m_writer.Write(value);
    public void Write(long value) => m_writer.Write(value);
    public void Write(float value) => m_writer.Write(value);
    public void Write(double value) => m_writer.Write(value);
    public void Write(bool value) => m_writer.Write(value);
    public void Write(string value) => m_writer.Write(value ?? "");
    public void Write(ZPackage package)
    {
        byte[] data = package.GetArray();
        m_writer.Write(data.Length);
        m_writer.Write(data);
    }

    public int ReadInt() => m_reader.ReadInt32();
    public long ReadLong() => m_reader.ReadInt64();
    public float ReadSingle() => m_reader.ReadSingle();
    public double ReadDouble() => m_reader.ReadDouble();
    public bool ReadBool() => m_reader.ReadBoolean();
    public string ReadString() => m_reader.ReadString();
    public ZPackage ReadPackage() => new ZPackage(m_reader.ReadBytes(m_reader.ReadInt32()));

    public byte[] GetArray()
    {
        m_writer.Flush();
        return m_stream.ToArray();
    }


    /// <summary>Writes RPC arguments as the wire carries them.</summary>
    internal void WriteArgs(object[] args)
    {
        foreach (object arg in args)
        {
            switch (arg)
            {
                case int i: Write(i); break;
                case long l: Write(l); break;
                case float f: Write(f); break;
                case double d: Write(d); break;
                case bool b: Write(b); break;
                case string s: Write(s); break;
                case ZPackage p: Write(p); break;
                default: throw new ArgumentException("An RPC can't carry a " + arg?.GetType());
            }
        }
    }

    internal object Read(Type type)
    {
        if (type == typeof(int)) return ReadInt();
        if (type == typeof(long)) return ReadLong();
        if (type == typeof(float)) return ReadSingle();
        if (type == typeof(double)) return ReadDouble();
        if (type == typeof(bool)) return ReadBool();
        if (type == typeof(string)) return ReadString();
        if (type == typeof(ZPackage)) return ReadPackage();
        throw new ArgumentException("An RPC can't carry a " + type);
    }
}

public class ZNetPeer
{
    public long m_uid;
    public ZNet m_net;
}

/// <summary>The game's messages between machines, routed by peer id.</summary>
public class ZRoutedRpc
{
    public const long Everybody = 0L;
    public static ZRoutedRpc instance;

    private readonly ZNet m_net;
    private readonly Dictionary<int, Action<long, ZPackage>> m_functions = new Dictionary<int, Action<long, ZPackage>>();
    private readonly Queue<(long sender, int method, byte[] data)> m_inbox = new Queue<(long, int, byte[])>();

    public ZRoutedRpc(ZNet net) => m_net = net;

    public void Register(string name, Action<long> f) => m_functions[name.GetStableHashCode()] = (sender, _) => f(sender);

    /// <summary>
    /// This stub registers handlers with at most one argument after the sender. The game also has
    /// overloads for handlers with several typed arguments.
    /// </summary>
    public void Register<T>(string name, Action<long, T> f) =>
        m_functions[name.GetStableHashCode()] = (sender, pkg) => f(sender, (T)pkg.Read(typeof(T)));

    public void InvokeRoutedRPC(string methodName, params object[] parameters) =>
        InvokeRoutedRPC(Everybody, methodName, parameters);

    /// <summary>
    /// A message goes only to this machine's direct peers. With one server and two clients, a
    /// client's broadcast therefore reaches the server and itself but not the other client, whereas
    /// the game's server passes routed messages on to its other peers.
    /// </summary>
    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        var pkg = new ZPackage();
        pkg.WriteArgs(parameters);
        byte[] data = pkg.GetArray();
        int method = methodName.GetStableHashCode();
        long self = m_net.GetUID();
        foreach (ZNetPeer peer in m_net.GetPeers())
            if (targetPeerID == Everybody || targetPeerID == peer.m_uid)
                peer.m_net.m_routedRpc.m_inbox.Enqueue((self, method, data));
        if (targetPeerID == Everybody || targetPeerID == self)
            m_inbox.Enqueue((self, method, data));
    }

    /// <summary>Hands each waiting message to its handler; the receiving machine runs this on its own frame.</summary>
    internal void Pump()
    {
        while (m_inbox.Count > 0)
        {
            var (sender, method, data) = m_inbox.Dequeue();
            if (m_functions.TryGetValue(method, out var f)) f(sender, new ZPackage(data));
        }
    }
}

/// <summary>One machine's network: its id, whether it is the server, its peers and the world clock.</summary>
public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    private static long s_nextUid = 1000;

    public bool m_server = true;
    public bool m_dedicated;
    internal ZRoutedRpc m_routedRpc;
    private readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();
    private long m_uid;
    private double m_netTime = 2040.0;

    private void Awake()
    {
        m_uid = ++s_nextUid;
        m_routedRpc = new ZRoutedRpc(this);
        if (instance == null)
        {
            instance = this;
            ZRoutedRpc.instance = m_routedRpc;
        }
    }

    private void OnDestroy()
    {
        foreach (ZNetPeer peer in m_peers.ToArray()) Disconnect(this, peer.m_net);
        if (instance == this)
        {
            instance = null;
            ZRoutedRpc.instance = null;
        }
    }

    private void Update()
    {
        m_netTime += Time.deltaTime;
        Use(m_routedRpc.Pump);
    }

    /// <summary>Runs code as this machine: ZNet.instance and ZRoutedRpc.instance are its own meanwhile.</summary>
    public void Use(Action action)
    {
        ZNet net = instance;
        ZRoutedRpc rpc = ZRoutedRpc.instance;
        instance = this;
        ZRoutedRpc.instance = m_routedRpc;
        try { action(); }
        finally
        {
            instance = net;
            ZRoutedRpc.instance = rpc;
        }
    }

    public static void Connect(ZNet server, ZNet client)
    {
        server.m_peers.Add(new ZNetPeer { m_uid = client.m_uid, m_net = client });
        client.m_peers.Add(new ZNetPeer { m_uid = server.m_uid, m_net = server });
        client.m_netTime = server.m_netTime;
    }

    public static void Disconnect(ZNet a, ZNet b)
    {
        a.m_peers.RemoveAll(p => p.m_net == b);
        b.m_peers.RemoveAll(p => p.m_net == a);
    }

    public long GetUID() => m_uid;
    public bool IsServer() => m_server;
    public bool IsDedicated() => m_dedicated;
    public List<ZNetPeer> GetPeers() => m_peers;
    public ZNetPeer GetServerPeer() => m_server ? null : m_peers.Find(p => p.m_net.m_server);
    public double GetTimeSeconds() => m_netTime;
    public DateTime GetTime() => new DateTime((long)(m_netTime * TimeSpan.TicksPerSecond));
    public void SetNetTime(double seconds) => m_netTime = seconds;
}

public class ZNetView : MonoBehaviour
{
    public static bool m_forceDisableInit;

    private ZDO m_zdo;
    private readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();

    private void Awake()
    {
        if (m_forceDisableInit || ZNetScene.instance == null) return;
        long owner = ZNet.instance != null ? ZNet.instance.GetUID() : 0;
        m_zdo = new ZDO(Utils.GetPrefabName(gameObject).GetStableHashCode(), owner);
        ZNetScene.instance.AddInstance(m_zdo, this);
    }

    private void OnDestroy()
    {
        if (m_zdo != null && ZNetScene.instance != null) ZNetScene.instance.RemoveInstance(m_zdo);
    }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo != null && m_zdo.IsOwner();

    public void Register(string name, Action<long> f) => m_functions[name] = f;
    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = f;

    /// <summary>This stand-in's objects are all owned here, so an RPC runs on the spot.</summary>
    public void InvokeRPC(string method, params object[] parameters)
    {
        if (!m_functions.TryGetValue(method, out Delegate f)) return;
        var args = new object[parameters.Length + 1];
        args[0] = ZNet.instance != null ? ZNet.instance.GetUID() : 0L;
        parameters.CopyTo(args, 1);
        f.DynamicInvoke(args);
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
    public List<GameObject> m_nonNetViewPrefabs = new List<GameObject>();
    private Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();
    private Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();

    private void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
        foreach (GameObject prefab in m_nonNetViewPrefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());
    public GameObject GetPrefab(int hash) => m_namedPrefabs.TryGetValue(hash, out GameObject prefab) ? prefab : null;

    internal void AddInstance(ZDO zdo, ZNetView view) => m_instances[zdo] = view;
    internal void RemoveInstance(ZDO zdo) => m_instances.Remove(zdo);
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject) => GetPrefabName(gameObject.name);

    public static string GetPrefabName(string name)
    {
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return clone >= 0 ? name.Substring(0, clone).TrimEnd() : name;
    }
}
