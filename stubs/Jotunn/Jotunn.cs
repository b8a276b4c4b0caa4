// Stand-in for Jotunn: piece registration on the hammer, the vanilla prefabs, console commands and
// the GUI helpers the plug-in calls.
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced, VersionCheckOnly, EveryoneMustHaveMod }
    public enum VersionStrictness { None, Major, Minor, Patch }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public CompatibilityLevel EnforceModOnClients;
        public VersionStrictness EnforceSameVersion;
        public NetworkCompatibility(CompatibilityLevel level, VersionStrictness strictness) { EnforceModOnClients = level; EnforceSameVersion = strictness; }
    }
}

namespace Jotunn.Extensions
{
    // RuneModel imports this namespace; none of its helpers is called.
    public static class GameObjectExtensions { }
}

namespace Jotunn.Configs
{
    public class PieceConfig
    {
        public string Name, Description, PieceTable, Category, CraftingStation;
        public readonly List<Piece.Requirement> Requirements = new List<Piece.Requirement>();

        public void AddRequirement(string item, int amount, bool recover) =>
            Requirements.Add(new Piece.Requirement { m_resItem = item, m_amount = amount, m_recover = recover });
    }
}

namespace Jotunn.Entities
{
    public class CustomPiece
    {
        public GameObject PiecePrefab;
        public Piece Piece;
        public string PieceTable;

        // A copy of the vanilla prefab, kept inactive as a prefab is, with the config on its Piece.
        public CustomPiece(string name, string baseName, PieceConfig config)
        {
            GameObject source = Managers.PrefabManager.Instance.GetPrefab(baseName);
            if (source == null) return;
            PiecePrefab = UnityEngine.Object.Instantiate(source);
            PiecePrefab.name = name;
            PiecePrefab.transform.SetParent(Managers.PrefabManager.Container.transform, false);
            PieceTable = config.PieceTable;
            Piece = PiecePrefab.GetComponent<Piece>();
            Piece.m_name = config.Name;
            Piece.m_description = config.Description;
            Piece.m_category = config.Category;
            Piece.m_craftingStation = config.CraftingStation ?? "";
            Piece.m_resources = config.Requirements.ToArray();
        }
    }

    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public virtual string Help => "";
        public abstract void Run(string[] args);
    }
}

namespace Jotunn.Managers
{
    public class PieceManager
    {
        public static readonly PieceManager Instance = new PieceManager();
        private readonly Dictionary<string, List<CustomPiece>> _tables = new Dictionary<string, List<CustomPiece>>();

        public void AddPiece(CustomPiece piece)
        {
            if (!_tables.TryGetValue(piece.PieceTable, out List<CustomPiece> table)) _tables[piece.PieceTable] = table = new List<CustomPiece>();
            table.Add(piece);
        }

        public CustomPiece GetPiece(string name)
        {
            foreach (List<CustomPiece> table in _tables.Values)
                foreach (CustomPiece p in table)
                    if (p.PiecePrefab.name == name) return p;
            return null;
        }
    }

    public class PrefabManager
    {
        public static readonly PrefabManager Instance = new PrefabManager();
        public static event Action OnVanillaPrefabsAvailable;
        private static GameObject _container;

        // Custom prefabs live under an inactive object, out of the running scene.
        internal static GameObject Container
        {
            get
            {
                if (_container == null) { _container = new GameObject("_JotunnPrefabs"); _container.SetActive(false); }
                return _container;
            }
        }

        public GameObject GetPrefab(string name) => Host.Prefabs.TryGetValue(name, out GameObject go) ? go : null;

        public static void RaiseVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();
    }

    public class CommandManager
    {
        public static readonly CommandManager Instance = new CommandManager();
        private readonly Dictionary<string, ConsoleCommand> _commands = new Dictionary<string, ConsoleCommand>();

        public void AddConsoleCommand(ConsoleCommand command) => _commands[command.Name] = command;

        public bool Run(string name, string[] args)
        {
            if (!_commands.TryGetValue(name, out ConsoleCommand c)) return false;
            c.Run(args);
            return true;
        }
    }

    public class GUIManager
    {
        public static readonly GUIManager Instance = new GUIManager();
        public static GameObject CustomGUIFront;
        public readonly Font NorseBold = new Font { name = "Norsebold" };
        public readonly Font AveriaSerif = new Font { name = "AveriaSerifLibre-Regular" };
        public readonly Font AveriaSerifBold = new Font { name = "AveriaSerifLibre-Bold" };
        private static int _blocks;

        // This stand-in always has a screen.
        public static bool IsHeadless() => false;
        public static void BlockInput(bool block) => _blocks += block ? 1 : -1;

        public GameObject CreateWoodpanel(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width, float height, bool draggable)
        {
            // The draggable argument is ignored and the Image gets no sprite; Jotunn's wood panel
            // shows the game's wood background and can be dragged when draggable is true.
            GameObject panel = new GameObject("Woodpanel", typeof(RectTransform), typeof(Image));
            panel.transform.SetParent(parent, false);
            RectTransform rt = (RectTransform)panel.transform;
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.anchoredPosition = position;
            rt.sizeDelta = new Vector2(width, height);
            return panel;
        }
    }
}
