// The start: does the part of BepInEx and the game. It loads the plug-in, starts a listen server
// whose host plays on it, places a runestone, then plays the world's events typed one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Bootstrap;
using Chronicles;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

// Defaults for the world and the character, replaced by --world and --name.
string world = "Valteren", name = "Ragnar";
// The sister mods are there only when asked for, before the plug-in looks for them.
bool mods = args.Contains("--mods");
if (mods) System.Reflection.Assembly.Load("Mods");
// The loop stops one short of the end so that each flag has a value after it. args[++i] takes that
// value and skips it, so "--world Midgard --name Bjorn" sets both, and a flag given last with no
// value is ignored.
for (int i = 0; i + 1 < args.Length; i++)
{
    if (args[i] == "--world") world = args[++i];
    else if (args[i] == "--name") name = args[++i];
}

// The game's words that the lines below use.
foreach (string[] w in new[] {
    new[] { "KEY_Use", "E" }, new[] { "enemy_eikthyr", "Eikthyr" }, new[] { "enemy_gdking", "The Elder" },
    new[] { "enemy_bonemass", "Bonemass" }, new[] { "enemy_dragon", "Moder" }, new[] { "enemy_goblinking", "Yagluth" },
    new[] { "enemy_neck", "Neck" }, new[] { "enemy_greyling", "Greyling" }, new[] { "enemy_troll", "Troll" },
    new[] { "enemy_greydwarf", "Greydwarf" }, new[] { "event_army_eikthyr", "Eikthyr rallies the creatures of the forest" },
    new[] { "event_foresttrolls", "The ground is shaking" }, new[] { "event_skeletons", "Skeleton surprise" } })
    Localization.instance.AddWord(w[0], w[1]);

// The cast to Plugin keeps its Config at hand for the set line.
Plugin plugin = (Plugin)Chainloader.LoadPlugin(typeof(Plugin));
Host.MainMenu();
Player player = Host.StartWorld(world, name);
// The stone exists only when the plug-in has registered its piece. Otherwise it stays null, and
// hover and use fail with a NullReferenceException, which the loop reports before going on.
GameObject stone = PieceManager.Instance.GetPiece("Chronicles_Runestone") != null
    ? Host.Place("Chronicles_Runestone", new Vector3(0f, 0f, 2f)) : null;
Frames(5);

const string Usage = "Lines: spawn [new] | join NAME X Z | move X Z | boss PREFAB $NAME [X Z] | die CAUSE [KILLER] | biome NUMBER"
    + " | raid NAME $MESSAGE | leave | day N | console LINE | hover | use | show | click LABEL | key escape|use"
    + " | set SECTION KEY VALUE | lang LANGUAGE | api CATEGORY ENGLISH | POLISH | wait SECONDS | quit"
    + " | with --mods: gods KEY ARG… | village KEY ARG… | guild TAG NAME KIND MEMBER NUMBER KEY | disband TAG";
// Guilds from guild lines, keyed by tag; held as object so that the Guilds type is named only
// inside ModLine.
Dictionary<string, object> guilds = new Dictionary<string, object>();
string line;
while ((line = System.Console.ReadLine()) != null && line.Trim() != "quit")
{
    // Empty words are dropped, so a run of spaces counts as one.
    string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (a.Length == 0) continue;
    // rest is the line after its first word, trimmed; spawn, console, click and api read it whole,
    // with its spaces kept.
    string rest = line.Trim().Substring(a[0].Length).Trim();
    try
    {
        switch (a[0])
        {
            case "spawn": player.OnSpawned(rest == "new"); break;
            case "join": Host.Join(a[1], At(a, 2)); break;
            case "move": player.transform.position = At(a, 1); break;
            case "boss":
                // A length above four means X and Z follow the name: "boss Bonemass
                // $enemy_bonemass 10 -5" has five words and spawns the boss at (10, 0, -5).
                // Without them the boss appears at the player.
                Character boss = Host.Spawn<Character>(a[1], a.Length > 4 ? At(a, 3) : player.transform.position);
                boss.m_boss = true;
                boss.m_name = a[2];
                boss.OnDeath();
                break;
            case "die":
                // The hit type is matched ignoring case; an unknown name throws ArgumentException,
                // which is reported below.
                HitData hit = new HitData { m_hitType = Enum.Parse<HitData.HitType>(a[1], true) };
                // A killer named like a connected peer becomes a spawned Player carrying that
                // name. Any other name is taken as a prefab and gets the "$enemy_" name the words
                // above define, so "Troll" becomes "$enemy_troll".
                if (a.Length > 2 && ZNet.instance.m_peers.Exists(p => p.m_playerName == a[2]))
                    hit.m_attacker = Host.Spawn<Player>("Player", player.transform.position);
                else if (a.Length > 2) hit.m_attacker = Host.Spawn<Character>(a[2], player.transform.position);
                if (hit.m_attacker is Player killer) killer.m_playerName = a[2];
                else if (hit.m_attacker != null) hit.m_attacker.m_name = "$enemy_" + a[2].ToLowerInvariant();
                player.Damage(hit);
                // The attacker exists only for this hit and is removed after it.
                if (hit.m_attacker != null) UnityEngine.Object.Destroy(hit.m_attacker.gameObject);
                break;
            case "biome":
                WorldGenerator.instance.m_biome = Enum.Parse<Heightmap.Biome>(a[1]);
                player.AddKnownBiome(new BiomeSector(WorldGenerator.instance.m_biome));
                break;
            case "raid":
                RandEventSystem.instance.SetRandomEvent(new RandomEvent { m_name = a[1], m_startMessage = a[2] }, player.transform.position);
                break;
            case "leave":
                // To the main menu and into the same world again; the runestone is saved with the world.
                Host.Leave();
                Host.MainMenu();
                player = Host.StartWorld(world, name);
                // "is not null": the old stone is destroyed now, and so equals null.
                if (stone is not null) stone = Host.Place("Chronicles_Runestone", new Vector3(0f, 0f, 2f));
                break;
            case "day": EnvMan.instance.m_day = int.Parse(a[1]); break;
            case "console": Console.instance.TryRunCommand(rest); break;
            case "hover": System.Console.WriteLine(stone.GetComponent<Hoverable>().GetHoverText()); break;
            case "use":
                ZInput.Press("Use");
                stone.GetComponent<Interactable>().Interact(player, false, false);
                break;
            case "show":
                // With no window open, Window() is null and the empty array makes show print
                // nothing.
                foreach (Text t in Window()?.GetComponentsInChildren<Text>() ?? new Text[0]) System.Console.WriteLine(Plain(t.text));
                break;
            case "click":
                // Labels are compared with their tags stripped. No matching button makes First
                // throw InvalidOperationException, and a closed window gives a
                // NullReferenceException; both are reported below.
                Window().GetComponentsInChildren<Button>().First(b => b.GetComponentsInChildren<Text>().Any(t => Plain(t.text) == rest)).onClick.Invoke();
                break;
            // Any key other than escape and use reaches the throw expression and is reported as a
            // bad line.
            case "key": ZInput.Press(a[1] == "escape" ? "Escape" : a[1] == "use" ? "Use" : throw new FormatException(a[1])); break;
            case "set":
                // The last two words are the key and the value, and all words between are the
                // section. So "set Saga Log MaxEntries 200" sets MaxEntries in section "Saga Log".
                // A value written as "" is passed on as the empty string.
                plugin.Config[string.Join(" ", a[1..^2]), a[^2]].SetSerializedValue(a[^1] == "\"\"" ? "" : a[^1]);
                break;
            case "lang": Localization.instance.SetLanguage(a[1]); break;
            case "api":
                // The text after the category is split at '|' into English and Polish; with no
                // '|', the Polish text is empty.
                string[] texts = rest.Substring(a[1].Length).Split('|');
                System.Console.WriteLine("ChronicleApi.Write: " + ChronicleApi.Write(a[1], texts[0].Trim(), texts.Length > 1 ? texts[1].Trim() : ""));
                break;
            case "wait":
                // Real time passes too, as in the game, so posts on other threads can go out.
                for (float s = float.Parse(a[1], CultureInfo.InvariantCulture); s > 0f; s -= 0.1f)
                {
                    Time.Step(0.1f);
                    System.Threading.Thread.Sleep(100);
                }
                break;
            case "gods": case "village": case "guild": case "disband":
                if (!mods) throw new InvalidOperationException("the sister mods are loaded with --mods");
                ModLine(a, guilds);
                break;
            default: throw new FormatException(a[0]);
        }
        Frames(5);
    }
    catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException
        || e is InvalidOperationException || e is NullReferenceException || e is KeyNotFoundException || e is MissingReferenceException
        || e is OverflowException)
    {
        System.Console.WriteLine("? " + e.Message + "\n" + Usage);
    }
}
// Runs on quit or at the end of input.
Host.Leave();

// Kept apart so that the mods' assembly is loaded only when one of their lines runs.
static void ModLine(string[] a, Dictionary<string, object> guilds)
{
    // gods and village pass a key and all remaining words, which may be none.
    switch (a[0])
    {
        case "gods": Gods.GodsServer.AnnounceAll(a[1], a[2..]); break;
        case "village": VikingsVillage.VillageServer.AnnounceAll(a[1], a[2..]); break;
        case "guild":
            // A guild is made at its first line and kept by tag; later lines reuse it and ignore a
            // different name in them.
            if (!guilds.ContainsKey(a[1])) guilds[a[1]] = new Guilds.Guild { Tag = a[1], Name = a[2] };
            ((Guilds.Guild)guilds[a[1]]).AddLog(int.Parse(a[3]), a[4], "", "", long.Parse(a[5]), a[6]);
            break;
        case "disband":
            // An unknown tag throws KeyNotFoundException from the dictionary before anything is
            // disbanded.
            Guilds.GuildServer.DisbandGuild((Guilds.Guild)guilds[a[1]]);
            guilds.Remove(a[1]);
            break;
    }
}

static void Frames(int n) { for (int i = 0; i < n; i++) Time.Step(); }

// X and Z come from two neighbouring words and Y is always 0; the invariant culture makes "1.5"
// parse the same on every machine.
static Vector3 At(string[] a, int i) =>
    new Vector3(float.Parse(a[i], CultureInfo.InvariantCulture), 0f, float.Parse(a[i + 1], CultureInfo.InvariantCulture));

// The open saga window, if any.
static GameObject Window() =>
    GUIManager.CustomGUIFront.GetComponentsInChildren<RectTransform>().FirstOrDefault(t => t.gameObject.name == "Chronicles_Saga")?.gameObject;

// Removes b, i, color and size tags, with or without a value, so "<color=orange>Moder</color>"
// prints as "Moder".
static string Plain(string text) => Regex.Replace(text, "</?(b|i|color|size)(=[^>]*)?>", "");
