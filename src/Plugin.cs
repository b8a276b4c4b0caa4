/*
 * Sets up the mod: it binds every config setting, installs the Harmony patches, registers the
 * runestone piece and the saga console command, then runs a once-per-second server tick and closes
 * the saga window on the client when it should. The lifecycle patches connect the saga to the
 * game: on Game.Start the RPCs are registered and the server loads its saga, and when ZNet is
 * destroyed both server and client state are dropped. The runestone is cloned from the first
 * vanilla stone wall prefab found once vanilla prefabs are available. It gets a custom model and a
 * RunestoneSaga component, which adds flickering lights, shows the latest verse on hover and opens
 * the saga window on use.
 */
using System;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Chronicles
{
    public enum SagaLanguage { Auto, English, Polish }
    public enum DeathMode { Notable, All, Off }

    /// <summary>
    /// Soft dependencies only affect load order, so the plugin still loads without them. The
    /// NetworkCompatibility setting makes Jotunn require the mod on every peer, with matching major
    /// and minor versions.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [BepInDependency("jalvazo.valheim.vikingsvillage", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("jalvazo.valheim.gods", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("jalvazo.valheim.guilds", BepInDependency.DependencyFlags.SoftDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGUID = "jalvazo.valheim.chronicles";
        public const string PluginName = "Chronicles of Northarun";
        public const string PluginVersion = "0.1.1";

        public const string DiscordUrl = "https://discord.gg/your-invite";

        /// <summary>
        /// Both are assigned at the start of Awake, so static access before that sees null.
        /// </summary>
        public static Plugin Instance;
        public static ManualLogSource Log;

        private Harmony _harmony;
        /// <summary>
        /// Seconds of frame time gathered on the server toward the next SagaServer.Tick call.
        /// </summary>
        private float _serverTick;

        // Config
        public static ConfigEntry<SagaLanguage> Language;
        public static ConfigEntry<bool> ShowNewEntries;
        public static ConfigEntry<bool> RunestoneLight;
        public static ConfigEntry<int> MaxEntries;
        public static ConfigEntry<bool> RecordBosses;
        public static ConfigEntry<float> BossPartyRange;
        public static ConfigEntry<DeathMode> Deaths;
        public static ConfigEntry<float> DeathCooldownMinutes;
        public static ConfigEntry<int> DeathVersesPerHour;
        public static ConfigEntry<float> DeathChance;
        public static ConfigEntry<string> DeathMilestones;
        public static ConfigEntry<string> WeakCreatures;
        public static ConfigEntry<bool> RecordBiomes;
        public static ConfigEntry<bool> RecordNewcomers;
        public static ConfigEntry<bool> RecordRaids;
        public static ConfigEntry<bool> RecordGods;
        public static ConfigEntry<bool> RecordGuilds;
        public static ConfigEntry<bool> RecordVillages;
        public static ConfigEntry<string> DiscordWebhook;
        public static ConfigEntry<SagaLanguage> DiscordLanguage;
        public static ConfigEntry<string> DiscordCategories;
        public static ConfigEntry<string> Recipe;
        public static ConfigEntry<string> Station;
        public static ConfigEntry<string> HammerCategory;

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            Language = Config.Bind("1 - Client", "Language", SagaLanguage.Auto,
                "Language of the saga window and messages: Auto (follows the game language), English or Polish.");
            // Rebuilding at once lets an open saga window switch language without being reopened.
            Language.SettingChanged += (_, __) => SagaUI.Rebuild();
            ShowNewEntries = Config.Bind("1 - Client", "ShowNewEntries", true,
                "Show new verses of the saga (bosses, deaths, discoveries, raids, the skald) in the top-left corner and in chat. Gods, Guilds and Vikings Village announce their own events already, so those are not repeated.");
            RunestoneLight = Config.Bind("1 - Client", "RunestoneLight", true,
                "The runes of the Chronicles runestone cast a warm light. Turn off on weak computers.");

            // BepInEx clamps values outside the acceptable range, so a value of 50 here is read as
            // 100.
            MaxEntries = Config.Bind("2 - Saga", "MaxEntries", 5000,
                new ConfigDescription("Most verses kept in the saga; the oldest are forgotten first.",
                new AcceptableValueRange<int>(100, 100000)));
            RecordBosses = Config.Bind("2 - Saga", "RecordBosses", true,
                "Write every boss kill into the saga (who, how many, the first kill on the server).");
            BossPartyRange = Config.Bind("2 - Saga", "BossPartyRange", 80f,
                new ConfigDescription("Players within this many metres of a dying boss share the glory.",
                new AcceptableValueRange<float>(10f, 300f)));
            Deaths = Config.Bind("2 - Saga", "Deaths", DeathMode.Notable,
                "Deaths in the saga: Notable = only absurd ones (falls, trees, drowning, own cart, weak creatures, another Viking, milestones), All = every death, Off = none.");
            DeathCooldownMinutes = Config.Bind("2 - Saga", "DeathPlayerCooldownMinutes", 90f,
                new ConfigDescription("Real minutes between two death verses of the same player (milestones are always written).",
                new AcceptableValueRange<float>(0f, 1440f)));
            DeathVersesPerHour = Config.Bind("2 - Saga", "DeathVersesPerHour", 3,
                new ConfigDescription("Most death verses for the whole server in one real hour (milestones not counted). 0 = no limit.",
                new AcceptableValueRange<int>(0, 100)));
            DeathChance = Config.Bind("2 - Saga", "DeathChance", 0.2f,
                new ConfigDescription("Chance that a common death (fall, drowning, fire, frost, poison, lava…) gets a verse. Rare ones (a tree, own cart, the edge of the world, a Neck, another Viking…) are always written if the limits allow.",
                new AcceptableValueRange<float>(0f, 1f)));
            DeathMilestones = Config.Bind("2 - Saga", "DeathMilestones", "10,25,50,100,200,500,1000",
                "Numbers of deaths of one player that are always worth a verse (comma separated).");
            WeakCreatures = Config.Bind("2 - Saga", "WeakCreatures", "Neck,Greyling,Boar,Boar_piggy,Deer,Hare,Hen,Chicken,Leech,Wolf_cub,Lox_Calf",
                "Creature prefabs whose victory over a Viking is embarrassing enough for the saga (comma separated).");
            RecordBiomes = Config.Bind("2 - Saga", "RecordBiomes", true,
                "Write the first Viking of the server to set foot in each biome.");
            RecordNewcomers = Config.Bind("2 - Saga", "RecordNewcomers", true,
                "Write the first arrival of every new character on the server.");
            RecordRaids = Config.Bind("2 - Saga", "RecordRaids", true,
                "Write raids and other world events (the ground shakes, the forest moves...) with the Viking they came for.");
            RecordGods = Config.Bind("2 - Saga", "RecordGods", true,
                "Favor of the Gods: Chosen and Legends of the gods, the end of every Blót.");
            RecordGuilds = Config.Bind("2 - Saga", "RecordGuilds", true,
                "Guilds: founding, levels, gold achievements, banners, disbanding.");
            RecordVillages = Config.Bind("2 - Saga", "RecordVillages", true,
                "Vikings Village: chapters of the village saga, all tales heard, the Kin and Hero reputation.");

            DiscordWebhook = Config.Bind("3 - Discord", "Webhook", "",
                "Optional Discord webhook URL (server only) — every new verse of the chosen categories is posted to the channel.");
            DiscordLanguage = Config.Bind("3 - Discord", "Language", SagaLanguage.English,
                "Language of the verses posted to Discord (Auto = English).");
            DiscordCategories = Config.Bind("3 - Discord", "Categories", "battles,fallen,explorers,gods,guilds,villages,skald",
                "Categories posted to Discord (comma separated): battles, fallen, explorers, gods, guilds, villages, skald.");

            // These three settings are read only once, in Runestone.Create, which is why a change
            // needs a restart.
            Recipe = Config.Bind("4 - Runestone", "Recipe", "Stone:40,Coal:10",
                "Build cost of the Chronicles runestone (Prefab:amount, comma separated). Restart needed.");
            Station = Config.Bind("4 - Runestone", "CraftingStation", "piece_workbench",
                "Crafting station that must be nearby to build the runestone (empty = none). Restart needed.");
            HammerCategory = Config.Bind("4 - Runestone", "HammerCategory", "Misc",
                "Hammer tab of the runestone (Misc, Crafting, Building, Furniture or a new tab name). Restart needed.");

            // The Harmony id is the plugin GUID, so UnpatchSelf in OnDestroy removes only the
            // patches made through this instance.
            _harmony = new Harmony(PluginGUID);
            _harmony.PatchAll(typeof(Patches));
            _harmony.PatchAll(typeof(Hooks));
            Integrations.Apply(_harmony);

            // This only subscribes to an event; the piece itself is built later, when vanilla
            // prefabs exist.
            Runestone.Register();
            CommandManager.Instance.AddConsoleCommand(new SagaAdminCommand());

            Log.LogInfo(PluginName + " " + PluginVersion + " loaded.");
        }

        private void Update()
        {
            // The tick runs only on the server. With 0.3 s frames the counter reads 0.3, 0.6, 0.9
            // and then 1.2, which fires the tick. Resetting to 0 drops the 0.2 s overshoot, so
            // ticks come slightly more than a second apart.
            if (ZNet.instance != null && ZNet.instance.IsServer())
            {
                _serverTick += Time.deltaTime;
                if (_serverTick >= 1f)
                {
                    _serverTick = 0f;
                    SagaServer.Tick();
                }
            }

            // A headless server has no UI, so the window handling below runs only on clients.
            if (GUIManager.IsHeadless()) return;
            // With no local player, for example after logout, an open window is closed.
            if (Player.m_localPlayer == null)
            {
                if (SagaUI.IsOpen) SagaUI.Close();
                return;
            }
            if (SagaUI.IsOpen)
            {
                bool cancel = ZInput.GetKeyDown(KeyCode.Escape);
                // A Use press does not count on the frame the window opened or the next one.
                // Without this, the same press that opened it through Interact would close it at
                // once. If the window opened on frame 100, Use closes it from frame 102 on.
                bool use = ZInput.GetButtonDown("Use") && Time.frameCount > SagaUI.OpenedFrame + 1;
                // The window also closes when the player dies or when SagaUI.TooFar reports it.
                if (cancel || use || Player.m_localPlayer.IsDead() || SagaUI.TooFar()) SagaUI.Close();
            }
        }

        private void OnDestroy()
        {
            if (_harmony != null) _harmony.UnpatchSelf();
        }
    }

    internal static class Patches
    {
        /// <summary>
        /// Runs after Game.Start. RPC registration comes first, so handlers exist before the server
        /// loads its saga.
        /// </summary>
        [HarmonyPatch(typeof(Game), nameof(Game.Start))]
        [HarmonyPostfix]
        private static void GameStart()
        {
            Rpc.Register();
            if (ZNet.instance != null && ZNet.instance.IsServer()) SagaServer.EnsureLoaded();
        }

        /// <summary>
        /// Runs when leaving a world, so the next world starts with empty server and client saga
        /// state and no stale window.
        /// </summary>
        [HarmonyPatch(typeof(ZNet), nameof(ZNet.OnDestroy))]
        [HarmonyPostfix]
        private static void ZNetDestroy()
        {
            SagaServer.Unload();
            SagaClient.Reset();
            if (SagaUI.IsOpen) SagaUI.Close();
        }

        /// <summary>
        /// Returning false skips Menu.Update. That keeps Escape from opening the game menu while
        /// the saga window is open, and on the frame it was closed, so the press that closed it
        /// does nothing more.
        /// </summary>
        [HarmonyPatch(typeof(Menu), "Update")]
        [HarmonyPrefix]
        private static bool MenuUpdate()
        {
            return !(SagaUI.IsOpen || SagaUI.ClosedFrame == Time.frameCount);
        }
    }

    /// <summary>
    /// Console command "saga". It only forwards its arguments to the server peer.
    /// </summary>
    internal class SagaAdminCommand : ConsoleCommand
    {
        public override string Name { get { return "saga"; } }
        public override string Help
        {
            get { return "Chronicles of Northarun (server admins): add <text> (a verse from the skald) | del <id> | last [n] (recent verses with their ids)"; }
        }
        public override void Run(string[] args)
        {
            // A server id of 0 is treated as not being connected, so nothing is sent.
            if (ZRoutedRpc.instance == null || Rpc.ServerId() == 0L)
            {
                Console.instance.Print("Not connected to a world.");
                return;
            }
            // The arguments are joined with single spaces and sent as one string, so "saga add The
            // wolves howled" arrives as "add The wolves howled".
            ZRoutedRpc.instance.InvokeRoutedRPC(Rpc.ServerId(), Rpc.Admin, string.Join(" ", args));
        }
    }

    internal static class Runestone
    {
        public const string PrefabName = "Chronicles_Runestone";
        /// <summary>
        /// A warm orange used for the runestone lights.
        /// </summary>
        public static readonly Color Glow = new Color(1f, 0.62f, 0.26f);

        /// <summary>
        /// Tried in this order; the first one that exists becomes the clone base.
        /// </summary>
        private static readonly string[] BaseCandidates = new string[] { "stone_wall_2x1", "stone_wall_1x1", "stone_wall_4x2" };

        public static void Register()
        {
            PrefabManager.OnVanillaPrefabsAvailable += Create;
        }

        private static void Create()
        {
            // Unsubscribing first means the piece is created once, even if the event fires again.
            PrefabManager.OnVanillaPrefabsAvailable -= Create;

            string baseName = null;
            foreach (string candidate in BaseCandidates)
            {
                if (PrefabManager.Instance.GetPrefab(candidate) != null) { baseName = candidate; break; }
            }
            if (baseName == null)
            {
                Plugin.Log.LogError("No vanilla stone piece found to build the runestone from — the runestone is not available.");
                return;
            }

            try
            {
                PieceConfig config = new PieceConfig();
                config.Name = Loc.T("hover_name");
                config.Description = Loc.T("piece_desc");
                config.PieceTable = "Hammer";
                // An empty category falls back to Misc. Other values are trimmed, so " Crafting "
                // becomes "Crafting".
                config.Category = string.IsNullOrEmpty(Plugin.HammerCategory.Value) ? "Misc" : Plugin.HammerCategory.Value.Trim();
                // An empty station adds no crafting station requirement.
                if (!string.IsNullOrEmpty(Plugin.Station.Value)) config.CraftingStation = Plugin.Station.Value.Trim();
                // "Stone:40,Coal:10" gives Stone ×40 and Coal ×10. An entry is skipped when it
                // lacks exactly one colon, when its amount does not parse, or when the amount is
                // zero or less. So "Stone", "Wood:5:2", "Coal:x" and "Coal:0" add nothing. The
                // last argument marks each requirement as recoverable.
                foreach (string part in Plugin.Recipe.Value.Split(','))
                {
                    string[] kv = part.Split(':');
                    int amount;
                    if (kv.Length == 2 && int.TryParse(kv[1].Trim(), out amount) && amount > 0)
                        config.AddRequirement(kv[0].Trim(), amount, true);
                }

                // Clones the chosen vanilla wall under the runestone prefab name.
                CustomPiece piece = new CustomPiece(PrefabName, baseName, config);
                GameObject go = piece.PiecePrefab;
                if (go == null) { Plugin.Log.LogError("Could not clone " + baseName + " for the runestone."); return; }
                // Each failure returns before AddPiece, so the runestone is never added half set
                // up.
                if (!RuneModel.Apply(go)) { Plugin.Log.LogError("Runestone model could not be loaded — runestone skipped."); return; }
                // Added to the prefab, so every placed runestone carries the component.
                go.AddComponent<RunestoneSaga>();

                // Any exception in the block is logged, and the runestone then stays unregistered.
                PieceManager.Instance.AddPiece(piece);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Runestone registration failed: " + ex);
            }
        }
    }

    public class RunestoneSaga : MonoBehaviour, Hoverable, Interactable
    {
        private ZNetView _nv;
        /// <summary>
        /// Empty arrays keep Update a no-op when Start adds no lights.
        /// </summary>
        private Light[] _lights = new Light[0];
        private float[] _base = new float[0];

        private void Awake()
        {
            _nv = GetComponent<ZNetView>();
        }

        private void Start()
        {
            // No lights are made for an invalid network view, on a headless server, when the
            // setting is off or when the model defines no light positions.
            if (_nv == null || !_nv.IsValid() || GUIManager.IsHeadless()) return;
            if (!Plugin.RunestoneLight.Value || RuneModel.Lights.Count == 0) return;

            System.Collections.Generic.List<Light> lights = new System.Collections.Generic.List<Light>();
            // One point light per model position. Each is parented with local coordinates, so it
            // sits on the stone and moves with it.
            foreach (Vector3 local in RuneModel.Lights)
            {
                GameObject go = new GameObject("ChroniclesLight");
                go.transform.SetParent(transform, false);
                go.transform.localPosition = local;
                Light light = go.AddComponent<Light>();
                light.type = LightType.Point;
                light.color = Runestone.Glow;
                light.intensity = 0.9f;
                light.range = 4.5f;
                light.shadows = LightShadows.None;
                lights.Add(light);
            }
            _lights = lights.ToArray();
            _base = new float[_lights.Length];
            // Base intensities are stored so the flicker in Update scales from them instead of
            // compounding.
            for (int i = 0; i < _lights.Length; i++) _base[i] = _lights[i].intensity;
        }

        private void Update()
        {
            if (_lights.Length == 0) return;
            float t = Time.time;
            // The factor is 0.85 + 0.2 × Perlin noise. With noise between 0 and 1 it spans 0.85 to
            // 1.05, which turns a base of 0.9 into about 0.77 to 0.95. The i × 5 offset samples a
            // different part of the noise for each light, so they do not flicker in step.
            for (int i = 0; i < _lights.Length; i++)
                if (_lights[i] != null)
                    _lights[i].intensity = _base[i] * (0.85f + 0.2f * Mathf.PerlinNoise(t * 1.3f + i * 5.0f, 0.4f));
        }

        public float GetHoverOffset() { return 0f; }
        public string GetHoverName() { return Loc.T("hover_name"); }
        public string GetHoverText()
        {
            // $KEY_Use is replaced with the bound key by the Localize call at the end.
            string s = "<color=#FFB75E>" + Loc.T("hover_name") + "</color>";
            s += "\n[<color=yellow><b>$KEY_Use</b></color>] " + Loc.T("hover_read");
            Entry last = SagaClient.Latest;
            if (last != null)
            {
                // The latest verse is stripped and then shortened past 140 characters. A
                // 200-character verse keeps 137 characters plus an ellipsis, 138 in all.
                string line = SagaServer.Strip(SagaText.Verse(last, Loc.IsPolish));
                if (line.Length > 140) line = line.Substring(0, 137) + "…";
                s += "\n<color=#A89F8A>" + Loc.T("hover_latest") + "</color>\n<size=14><color=#D8CCB0>" + line + "</color></size>";
            }
            return Localization.instance.Localize(s);
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Held presses and other players' presses are ignored. Returning true tells the game
            // the interaction was handled.
            if (hold || user != Player.m_localPlayer) return false;
            SagaUI.Open(this);
            return true;
        }

        /// <summary>
        /// Returning false means no item can be used on the runestone.
        /// </summary>
        public bool UseItem(Humanoid user, ItemDrop.ItemData item) { return false; }
    }
}
