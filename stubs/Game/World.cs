// Stand-in for the game's world, input and screens: its day, its one biome, world events, the pause
// menu, the inventory, messages, chat and console (these print to standard output), and its words.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Jotunn.Managers;
using UnityEngine;

public class Game : MonoBehaviour
{
    public static Game instance;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { instance = this; }
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public int m_day = 1;
    private void Awake() { instance = this; }
    public int GetCurrentDay() => m_day;
}

public class WorldGenerator
{
    public static WorldGenerator instance;
    // This stand-in's world is one biome, which the start changes.
    public Heightmap.Biome m_biome = Heightmap.Biome.Meadows;
    public Heightmap.Biome GetBiome(Vector3 point) => m_biome;
}

public class RandomEvent
{
    public string m_name = "";
    public string m_startMessage = "";
}

public class RandEventSystem : MonoBehaviour
{
    public static RandEventSystem instance;
    private void Awake() { instance = this; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetRandomEvent(RandomEvent ev, Vector3 pos)
    {
        MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, Localization.instance.Localize(ev.m_startMessage));
    }
}

public class Menu : MonoBehaviour
{
    private static bool m_visible;
    public static bool IsVisible() => m_visible;

    private void Update()
    {
        if (!ZInput.GetKeyDown(KeyCode.Escape)) return;
        m_visible = !m_visible;
        System.Console.WriteLine("[Menu] The pause menu " + (m_visible ? "opens." : "closes."));
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    private static bool m_visible;
    private void Awake() { instance = this; }
    public static bool IsVisible() => m_visible;
    public void Hide() { m_visible = false; }
}

public static class ZInput
{
    private static readonly Dictionary<string, int> Pressed = new Dictionary<string, int>();

    // The key or button is down during the coming frame.
    public static void Press(string key) => Pressed[key] = Time.frameCount + 1;
    public static bool GetKeyDown(KeyCode key) => GetButtonDown(key.ToString());
    public static bool GetButtonDown(string name) => Pressed.TryGetValue(name, out int frame) && frame == Time.frameCount;
}

public static class Utils
{
    public static string GetPrefabName(GameObject go)
    {
        string name = go.name;
        int paren = name.IndexOf('(');
        return (paren >= 0 ? name.Substring(0, paren) : name).Trim();
    }
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public string m_resItem;
        public int m_amount;
        public bool m_recover;
    }

    public string m_name = "", m_description = "", m_category = "", m_craftingStation = "";
    public Requirement[] m_resources = new Requirement[0];
    public Sprite m_icon;
    public bool m_notOnFloor, m_inCeilingOnly, m_groundPiece, m_groundOnly, m_cultivatedGroundOnly, m_waterPiece,
        m_noInWater, m_notOnWood, m_notOnTiltingSurface, m_clipGround, m_clipEverything, m_noClipping,
        m_onlyInTeleportArea, m_allowedInDungeons;
    public int m_comfort;
}

public class WearNTear : MonoBehaviour
{
    public enum MaterialType { Wood, Stone, Iron, HardWood, Marble }
    public float m_health = 100f;
    public bool m_noRoofWear, m_noSupportWear, m_supports, m_burnable = true;
    public MaterialType m_materialType;
}

public class Localization
{
    public static Localization instance = new Localization();
    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>();
    private string m_language = "English";

    public void AddWord(string key, string text) => m_words[key] = text;
    public string GetSelectedLanguage() => m_language;
    public void SetLanguage(string language) => m_language = language;

    // Each $word becomes the game's word; an unknown one shows as [word].
    public string Localize(string text) =>
        Regex.Replace(text ?? "", @"\$(\w+)", m => m_words.TryGetValue(m.Groups[1].Value, out string w) ? w : "[" + m.Groups[1].Value + "]");
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    public static MessageHud instance;
    private void Awake() { instance = this; }
    public void ShowMessage(MessageType type, string text) => System.Console.WriteLine("[" + type + "] " + text);
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    private void Awake() { instance = this; }
    public void AddString(string text) => System.Console.WriteLine("[Chat] " + text);
}

public class Console : MonoBehaviour
{
    public static Console instance;
    private void Awake() { instance = this; }
    public void Print(string text) => System.Console.WriteLine("[Console] " + text);

    // A typed line runs the console command named by its first word, with the rest as arguments.
    public void TryRunCommand(string line)
    {
        string[] words = line.Trim().Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        // Only commands added to the CommandManager run here; the game's own built-in console
        // commands are unknown to this stub and are reported as unknown.
        if (!CommandManager.Instance.Run(words[0], words[1..])) Print("Unknown command: " + words[0]);
    }
}
