// Stand-in for the game's own start, shared by the start (example/) and the tests: the main menu
// with the vanilla prefabs, then a listen server whose host plays on it as its admin.
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.Rendering;

public static class Host
{
    public static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
    private static readonly System.Random Ids = new System.Random();
    private static GameObject _world;

    // The main menu: the vanilla prefabs are loaded, and Jotunn announces them.
    public static void MainMenu()
    {
        if (Prefabs.Count == 0)
        {
            GameObject holder = new GameObject("_VanillaPrefabs");
            holder.SetActive(false);
            foreach (string name in new[] { "stone_wall_1x1", "stone_wall_2x1", "stone_wall_4x2" })
                Prefabs[name] = StonePiece(name, holder.transform);
        }
        PrefabManager.RaiseVanillaPrefabsAvailable();
    }

    // Starts the world with the local player at the spawn point; Game.Start runs on the first frame.
    public static Player StartWorld(string world, string playerName)
    {
        ZDOMan.s_sessionID = Ids.NextInt64(1, long.MaxValue);
        ZDOMan.instance = new ZDOMan();
        ZRoutedRpc.instance = new ZRoutedRpc();
        WorldGenerator.instance = new WorldGenerator();
        // A new scene: Jotunn builds the front GUI anew, and what stood under the old one goes with it.
        Object.Destroy(GUIManager.CustomGUIFront);
        GUIManager.CustomGUIFront = new GameObject("CustomGUIFront", typeof(RectTransform));
        _world = new GameObject("_World", typeof(ZNet), typeof(EnvMan), typeof(RandEventSystem), typeof(MessageHud),
            typeof(Chat), typeof(Console), typeof(Menu), typeof(InventoryGui));
        ZNet.instance.m_worldName = world;
        Player player = Spawn<Player>("Player", Vector3.zero);
        player.m_playerID = IdOf(playerName);
        player.m_playerName = playerName;
        Player.m_localPlayer = player;
        _world.AddComponent<Game>();
        Time.Step();
        return player;
    }

    // Another player online at that spot; a peer whose host name is not on the admin list.
    public static ZNetPeer Join(string name, Vector3 position)
    {
        long uid = Ids.NextInt64(1, long.MaxValue);
        ZDO zdo = ZDOMan.instance.CreateNewZDO(uid, out ZDOID id);
        zdo.Set(ZDOVars.s_playerID, IdOf(name));
        zdo.SetPosition(position);
        ZNetPeer peer = new ZNetPeer
        {
            m_uid = uid, m_characterID = id, m_playerID = IdOf(name), m_playerName = name,
            m_socket = new Socket { Name = "Steam_" + IdOf(name) }, m_refPos = position
        };
        ZNet.instance.m_peers.Add(peer);
        return peer;
    }

    // A creature or character of the world, owned by this instance.
    public static T Spawn<T>(string prefab, Vector3 position) where T : Character
    {
        GameObject go = new GameObject(prefab, typeof(ZNetView), typeof(T));
        go.transform.SetParent(_world.transform, false);
        go.transform.position = position;
        return go.GetComponent<T>();
    }

    // A piece taken from the hammer and placed: a copy of the registered prefab.
    public static GameObject Place(string piece, Vector3 position)
    {
        GameObject go = Object.Instantiate(PieceManager.Instance.GetPiece(piece).PiecePrefab);
        go.transform.SetParent(_world.transform, false);
        go.transform.position = position;
        return go;
    }

    // Leaving the world: ZNet goes first, then everything in it.
    public static void Leave()
    {
        ZNet.instance.OnDestroy();
        Object.Destroy(_world);
        Player.m_localPlayer = null;
        ZDOMan.instance = null;
    }

    private static long IdOf(string name)
    {
        ulong h = 14695981039346656037UL;
        foreach (char c in name) h = (h ^ c) * 1099511628211UL;
        return (long)(h >> 1);
    }

    private static GameObject StonePiece(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(ZNetView), typeof(Piece), typeof(WearNTear));
        go.layer = 10;
        go.transform.SetParent(parent, false);
        Shader shader = new Shader("Custom/Piece", ("_MainTex", ShaderPropertyType.Texture), ("_Color", ShaderPropertyType.Color),
            ("_BumpMap", ShaderPropertyType.Texture), ("_BumpScale", ShaderPropertyType.Float), ("_EmissionMap", ShaderPropertyType.Texture),
            ("_EmissionColor", ShaderPropertyType.Color), ("_MetallicGlossMap", ShaderPropertyType.Texture), ("_Cutoff", ShaderPropertyType.Float));
        Material stone = new Material(shader) { name = "stonewall" };
        stone.SetTexture("_MainTex", new Texture2D(256, 256, TextureFormat.RGBA32, true) { name = "stonewall_d" });
        GameObject model = new GameObject("new", typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));
        model.layer = 10;
        model.transform.SetParent(go.transform, false);
        model.GetComponent<MeshRenderer>().sharedMaterials = new[] { stone };
        for (int i = 0; i < 4; i++)
        {
            GameObject snap = new GameObject("_snappoint") { tag = "snappoint" };
            snap.transform.SetParent(go.transform, false);
            snap.transform.localPosition = new Vector3(i % 2 - 0.5f, i / 2, 0f);
        }
        return go;
    }

    private class Socket : ISocket
    {
        public string Name;
        public string GetHostName() => Name;
    }
}
