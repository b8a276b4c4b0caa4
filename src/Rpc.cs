using System.Collections.Generic;
using UnityEngine;

namespace Chronicles;

// The saga's wire protocol. Every message name is prefixed with the mod name, so two mods on one
// server can never step on each other's RPCs.
internal static class Rpc
{
    /// <summary>
    /// Both ends register handlers under these exact strings, so a renamed constant must reach
    /// client and server together or the calls find no handler.
    /// </summary>
    public const string Hello   = "CH_Hello";    // client -> server
    public const string Boss    = "CH_Boss";     // client -> server: a boss may have fallen
    public const string Death   = "CH_Death";    // client -> server: the local player died
    public const string Biome   = "CH_Biome";    // client -> server: first time reaching a biome
    public const string Request = "CH_Request";  // client -> server: paginated read
    public const string Admin   = "CH_Admin";    // client -> server: admin command string
    public const string Page    = "CH_Page";     // server -> client: a page of verses
    public const string New     = "CH_New";      // server -> client: verses just carved
    public const string Msg     = "CH_Msg";      // server -> client: a one-line message

    public static void Register()
    {
        var r = ZRoutedRpc.instance;
        // Routed RPCs exist only once a network session is up; called earlier, this registers
        // nothing. Every instance registers both the server and the client handlers.
        if (r == null) return;
        r.Register<bool>(Hello, SagaServer.RPC_Hello);
        r.Register<ZPackage>(Boss, SagaServer.RPC_Boss);
        r.Register<ZPackage>(Death, SagaServer.RPC_Death);
        r.Register<int>(Biome, SagaServer.RPC_Biome);
        r.Register<ZPackage>(Request, SagaServer.RPC_Request);
        r.Register<string>(Admin, SagaServer.RPC_Admin);
        r.Register<ZPackage>(Page, SagaClient.RPC_Page);
        r.Register<ZPackage>(New, SagaClient.RPC_New);
        r.Register<string>(Msg, SagaClient.RPC_Msg);
    }

    // The server's ZDO session id. 0 = not connected to anyone yet.
    public static long ServerId()
    {
        if (ZNet.instance == null) return 0;
        // A host talks to itself through its own session id.
        if (ZNet.instance.IsServer()) return ZDOMan.GetSessionID();
        var p = ZNet.instance.GetServerPeer();
        return p == null ? 0 : p.m_uid;
    }

    public static bool IsServer => ZNet.instance != null && ZNet.instance.IsServer();

    public static void ToServer(string method, params object[] args)
    {
        long s = ServerId();
        // Dropped silently when offline or when no server peer is known yet.
        if (ZRoutedRpc.instance == null || s == 0) return;
        ZRoutedRpc.instance.InvokeRoutedRPC(s, method, args);
    }

    // Who sent this routed RPC: (pid, name). False if it cannot be resolved.
    public static bool Resolve(long sender, out long pid, out string name)
    {
        pid = 0; name = "";
        // The host calling its own RPC: the identity comes from the local player, who may not be
        // spawned yet.
        if (sender == ZDOMan.GetSessionID())
        {
            if (Player.m_localPlayer == null) return false;
            pid = Player.m_localPlayer.GetPlayerID();
            name = Player.m_localPlayer.GetPlayerName();
            return pid != 0;
        }
        var peer = ZNet.instance.GetPeer(sender);
        if (peer == null) return false;
        var zdo = ZDOMan.instance.GetZDO(peer.m_characterID);
        // The player id stored on the character ZDO is preferred. The peer's own id is the
        // fallback when the ZDO is absent or holds 0.
        if (zdo != null) pid = zdo.GetLong(ZDOVars.s_playerID, 0L);
        if (pid == 0) pid = peer.m_playerID;
        name = peer.m_playerName ?? "";
        return pid != 0;
    }

    public static bool IsAdminSender(long sender)
    {
        // Any exception while reading the peer or the admin list counts as not admin.
        try
        {
            if (sender == ZDOMan.GetSessionID()) return ZNet.instance.LocalPlayerIsAdminOrHost();
            var peer = ZNet.instance.GetPeer(sender);
            if (peer == null || peer.m_socket == null) return false;
            string host = peer.m_socket.GetHostName() ?? "";
            if (ZNet.instance.IsAdmin(host)) return true;
            // The admin list may store ids by their bare number; hosts may arrive prefixed, e.g. "Steam_<id>".
            int us = host.IndexOf('_');
            string bare = us >= 0 ? host.Substring(us + 1) : host;
            return bare.Length > 0 && (ZNet.instance.IsAdmin(bare) || ZNet.instance.IsAdmin("Steam_" + bare));
        }
        catch { return false; }
    }

    // Players currently online: local player + every joined peer that has a body in the world.
    public static List<OnlinePlayer> Online()
    {
        var list = new List<OnlinePlayer>();
        if (ZNet.instance == null) return list;
        // A dedicated server has no player of its own to list.
        if (Player.m_localPlayer != null && !ZNet.instance.IsDedicated())
        {
            var p = new OnlinePlayer();
            p.Pid = Player.m_localPlayer.GetPlayerID();
            p.Uid = ZDOMan.GetSessionID();
            p.Name = Player.m_localPlayer.GetPlayerName();
            p.Pos = Player.m_localPlayer.transform.position;
            list.Add(p);
        }
        foreach (var peer in ZNet.instance.GetPeers())
        {
            // Peers still loading have no character yet and are left out.
            if (peer.m_characterID.IsNone()) continue;
            var op = new OnlinePlayer();
            var zdo = ZDOMan.instance.GetZDO(peer.m_characterID);
            if (zdo != null)
            {
                op.Pid = zdo.GetLong(ZDOVars.s_playerID, 0L);
                op.Pos = zdo.GetPosition();
            }
            else op.Pos = peer.m_refPos;
            if (op.Pid == 0) op.Pid = peer.m_playerID;
            // Peer entries whose id cannot be resolved are dropped.
            if (op.Pid == 0) continue;
            op.Uid = peer.m_uid;
            op.Name = peer.m_playerName ?? "";
            list.Add(op);
        }
        return list;
    }
}

/// <summary>
/// Pid identifies the player; Uid is the session id a routed RPC targets.
/// </summary>
internal class OnlinePlayer
{
    public long Pid;
    public long Uid;
    public string Name = "";
    public Vector3 Pos;
}
