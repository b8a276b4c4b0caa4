/*
 * Keeps one world's saga on the server in static collections: verses, per-player hero tallies,
 * boss kill counts and claimed biomes. EnsureLoaded must run first and fills them from a per-world
 * file; while Ready is false, Record returns null and every handler does nothing. The handlers
 * resolve the sender, update the hero counts, apply the settings and limits, and call Record.
 * Record appends a verse, trims the oldest, sends it to every client and hands it to Discord.Post.
 * Tick writes everything back only when something changed, and Unload saves before clearing.
 * Clients page through verses with RPC_Request, and admins add, delete or list verses with
 * RPC_Admin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using UnityEngine;

namespace Chronicles;

/// <summary>The server's saga: what is written, kept, saved and told to the clients.</summary>
internal static class SagaServer
{
    /// <summary>
    /// Oldest first with rising ids; trimming in Record removes from the front, and a page request
    /// walks it from the back.
    /// </summary>
    private static readonly List<Entry> Entries = new();
    /// <summary>
    /// Keyed by player id; the name is refreshed whenever that player says hello.
    /// </summary>
    private static readonly Dictionary<long, Hero> Heroes = new();
    private static readonly Dictionary<string, int> BossKills = new();
    /// <summary>
    /// Biome numbers already claimed; each biome earns a first-find verse only once per world.
    /// </summary>
    private static readonly HashSet<int> Claimed = new();
    /// <summary>Real-time ticks of the death verses of the last hour (milestones not counted).</summary>
    private static readonly List<long> DeathVerses = new();
    /// <summary>The real day of each guild tag's last banner verse.</summary>
    private static readonly Dictionary<string, DateTime> Banners = new();
    /// <summary>
    /// Cause numbers that, in Notable mode, are written only by chance.
    /// </summary>
    private static readonly int[] CommonCauses = { 3, 4, 5, 6, 7, 8, 9, 22 };
    private static readonly System.Random Chance = new();
    /// <summary>
    /// Never reused, even after a delete, so ids keep rising across saves; 0 stays free to mean no
    /// limit in a page request.
    /// </summary>
    private static long _nextId = 1;
    private static bool _dirty;
    private static string _path;

    public static bool Ready { get; private set; }

    // ---------------------------------------------------------------- save and load

    public static void EnsureLoaded()
    {
        if (Ready) return;
        // One file per world, named after it, under the config folder.
        _path = Path.Combine(Paths.ConfigPath, "Chronicles", ZNet.instance.GetWorldName() + ".saga");
        try
        {
            if (File.Exists(_path)) Load(new ZPackage(File.ReadAllBytes(_path)));
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError("Could not read the saga " + _path + ": " + ex.Message);
            // A broken file can leave a half-read saga, so everything is cleared; Ready is still
            // set, and the next save writes over the file.
            Forget();
        }
        Ready = true;
    }

    public static void Unload()
    {
        if (!Ready) return;
        // Unsaved changes are written before the collections are cleared.
        Tick();
        Forget();
        Ready = false;
    }

    public static void Tick()
    {
        // Nothing is written until something has changed. The writes follow the order Load reads.
        // DeathVerses and Banners are not saved, so their limits start over with each load.
        if (!Ready || !_dirty) return;
        ZPackage p = new();
        p.Write(_nextId);
        p.Write(Entries.Count);
        foreach (Entry e in Entries) e.Write(p);
        p.Write(Heroes.Count);
        foreach (Hero h in Heroes.Values) h.Write(p);
        p.Write(BossKills.Count);
        foreach (KeyValuePair<string, int> kv in BossKills) { p.Write(kv.Key); p.Write(kv.Value); }
        p.Write(Claimed.Count);
        foreach (int b in Claimed) p.Write(b);
        Directory.CreateDirectory(Path.GetDirectoryName(_path));
        File.WriteAllBytes(_path, p.GetArray());
        _dirty = false;
    }

    private static void Load(ZPackage p)
    {
        // Each list is read as a count followed by its items, in the order Tick wrote them.
        _nextId = p.ReadLong();
        for (int i = p.ReadInt(); i > 0; i--) Entries.Add(Entry.Read(p));
        for (int i = p.ReadInt(); i > 0; i--) { Hero h = Hero.Read(p); Heroes[h.Pid] = h; }
        for (int i = p.ReadInt(); i > 0; i--) BossKills[p.ReadString()] = p.ReadInt();
        for (int i = p.ReadInt(); i > 0; i--) Claimed.Add(p.ReadInt());
    }

    private static void Forget()
    {
        Entries.Clear();
        Heroes.Clear();
        BossKills.Clear();
        Claimed.Clear();
        DeathVerses.Clear();
        Banners.Clear();
        _nextId = 1;
        _dirty = false;
    }

    // ---------------------------------------------------------------- writing

    public static Entry Record(string kind, params string[] args)
    {
        if (!Ready) return null;
        // The id is taken and then advanced; Day is the game day, or 0 when no environment exists.
        Entry e = new() { Id = _nextId++, Ticks = DateTime.UtcNow.Ticks, Day = Day(), Kind = kind, A = args };
        Entries.Add(e);
        // The oldest verses are forgotten first.
        if (Entries.Count > Plugin.MaxEntries.Value) Entries.RemoveRange(0, Entries.Count - Plugin.MaxEntries.Value);
        _dirty = true;
        // A new verse goes out with fresh true; the copy RPC_Hello sends carries false.
        Send(ZRoutedRpc.Everybody, true, e);
        Discord.Post(e);
        return e;
    }

    public static string Strip(string text) => Regex.Replace(text ?? "", "</?(b|i|color|size)(=[^>]*)?>", "");

    public static bool BannerAllowed(string tag)
    {
        DateTime today = DateTime.Now.Date;
        // One banner verse per tag each local calendar day: the first call records today and
        // returns true, and any later call that day returns false. A null tag shares the slot of
        // the empty one.
        if (Banners.TryGetValue(tag ?? "", out DateTime day) && day == today) return false;
        Banners[tag ?? ""] = today;
        return true;
    }

    private static int Day() => EnvMan.instance != null ? EnvMan.instance.GetCurrentDay() : 0;

    private static void Send(long target, bool fresh, Entry e)
    {
        ZPackage p = new();
        p.Write(fresh);
        e.Write(p);
        ZRoutedRpc.instance.InvokeRoutedRPC(target, Rpc.New, p);
    }

    private static Hero HeroOf(long pid, string name)
    {
        // Makes the hero on first sight and marks the saga dirty either way, since callers change
        // the hero's counts next.
        if (!Heroes.TryGetValue(pid, out Hero h)) Heroes[pid] = h = new Hero { Pid = pid, Name = name, Joined = DateTime.UtcNow.Ticks };
        _dirty = true;
        return h;
    }

    /// <summary>A comma-separated setting's items, trimmed, empty ones left out.</summary>
    public static List<string> List(string setting) =>
        setting.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();

    // ---------------------------------------------------------------- the handlers

    public static void RPC_Hello(long sender, bool spawnValkyrie)
    {
        if (!Ready || !Rpc.Resolve(sender, out long pid, out string name)) return;
        // A known player keeps its counts and takes the current name.
        if (Heroes.TryGetValue(pid, out Hero known)) { known.Name = name; _dirty = true; }
        else
        {
            HeroOf(pid, name);
            // The Valkyrie brings a character only on its first arrival in a world.
            if (spawnValkyrie && Plugin.RecordNewcomers.Value) Record("newcomer", name, Heroes.Count.ToString());
        }
        // The newest verse goes only to the player who just said hello.
        if (Entries.Count > 0) Send(sender, false, Entries[Entries.Count - 1]);
    }

    public static void RPC_Boss(long sender, ZPackage p)
    {
        // The package is read in full before any check, and the int read last is not used.
        string prefab = p.ReadString(), boss = p.ReadString();
        Vector3 pos = p.ReadVector3();
        p.ReadInt();
        if (!Ready || !Plugin.RecordBosses.Value || !Rpc.Resolve(sender, out long pid, out string name)) return;
        // Everyone online within BossPartyRange of the kill shares it; if nobody is found there,
        // the sender alone is credited.
        List<OnlinePlayer> party = Rpc.Online().Where(o => Vector3.Distance(o.Pos, pos) <= Plugin.BossPartyRange.Value).ToList();
        if (party.Count == 0) party.Add(new OnlinePlayer { Pid = pid, Name = name });
        foreach (OnlinePlayer o in party) HeroOf(o.Pid, o.Name).Bosses++;
        BossKills.TryGetValue(boss, out int kills);
        BossKills[boss] = ++kills;
        // The arguments are the boss, the prefab, the party names one per line, the kill count,
        // and "1" only on the first kill. A third kill of the same boss gives "3" and "0".
        Record("boss", boss, prefab, string.Join("\n", party.Select(o => o.Name)), kills.ToString(), kills == 1 ? "1" : "0");
    }

    public static void RPC_Death(long sender, ZPackage p)
    {
        int cause = p.ReadInt();
        string enemy = p.ReadString(), enemyName = p.ReadString(), killer = p.ReadString();
        int biome = p.ReadInt();
        if (!Ready || !Rpc.Resolve(sender, out long pid, out string name)) return;
        Hero h = HeroOf(pid, name);
        // The death is counted before any setting is read, so the tally and milestones stay right
        // even with Deaths off.
        h.Deaths++;
        // A killer wins over a creature, and a listed weak creature over any other. With neither,
        // a cause from 3 to 24 gives "env" and the number, such as "env7"; anything else is
        // "other".
        string kind = killer.Length > 0 ? "pvp"
            : enemy.Length > 0 ? (List(Plugin.WeakCreatures.Value).Contains(enemy, StringComparer.OrdinalIgnoreCase) ? "weak" : "foe")
            : cause >= 3 && cause <= 24 ? "env" + cause : "other";
        // The new count is matched as text, so with milestones "10, 50, 100" the tenth death gives
        // a milestone verse.
        bool milestone = List(Plugin.DeathMilestones.Value).Contains(h.Deaths.ToString());
        long now = DateTime.UtcNow.Ticks;
        if (Plugin.Deaths.Value == DeathMode.Off) return;
        // A milestone is always written and counts toward no limit.
        if (!milestone)
        {
            if (Plugin.Deaths.Value == DeathMode.Notable)
            {
                if (kind == "foe" || kind == "other") return;
                // A common cause goes through only when the roll falls below DeathChance; at 0.25,
                // about one in four is written.
                if (kind.StartsWith("env") && CommonCauses.Contains(cause) && Chance.NextDouble() >= Plugin.DeathChance.Value) return;
            }
            // Each hero gets no second verse within the cooldown; a LastDeathVerse of 0 means none
            // has been written yet.
            if (h.LastDeathVerse != 0 && now - h.LastDeathVerse < TimeSpan.FromMinutes(Plugin.DeathCooldownMinutes.Value).Ticks) return;
            // Times older than an hour are dropped before counting; a limit of 0 or less means no
            // hourly cap.
            DeathVerses.RemoveAll(t => now - t >= TimeSpan.TicksPerHour);
            if (Plugin.DeathVersesPerHour.Value > 0 && DeathVerses.Count >= Plugin.DeathVersesPerHour.Value) return;
        }
        Record("death", name, kind, enemyName, killer, biome.ToString(), h.Deaths.ToString(), milestone ? "1" : "0");
        // Milestones set no cooldown and take no place in the hourly count.
        if (milestone) return;
        h.LastDeathVerse = now;
        DeathVerses.Add(now);
    }

    public static void RPC_Biome(long sender, int biome)
    {
        if (!Ready || !Plugin.RecordBiomes.Value || !Rpc.Resolve(sender, out long pid, out string name)) return;
        // Add fails for a biome already claimed, so only the first finder is credited.
        if (!Claimed.Add(biome)) return;
        HeroOf(pid, name).Firsts++;
        Record("biome", name, biome.ToString());
    }

    public static void OnRaid(RandomEvent ev, Vector3 pos)
    {
        if (!Plugin.RecordRaids.Value) return;
        // The raid goes to the nearest online player, or to an empty name when nobody is online;
        // OnRaid does not check Ready, but Record does.
        OnlinePlayer target = Rpc.Online().OrderBy(o => Vector3.Distance(o.Pos, pos)).FirstOrDefault();
        Record("raid", target != null ? target.Name : "", ev.m_name, ev.m_startMessage,
            ((int)WorldGenerator.instance.GetBiome(pos)).ToString());
    }

    public static void RPC_Request(long sender, ZPackage p)
    {
        int cat = p.ReadInt();
        long before = p.ReadLong();
        int count = p.ReadInt();
        if (!Ready) return;
        List<Entry> page = new();
        bool hasMore = false;
        // Walks from newest to oldest, skipping other categories (0 takes all) and ids at or above
        // before (0 starts at the newest). Once the page is full, one more match sets hasMore and
        // stops the walk. With count 20, a following request can pass this page's oldest id as
        // before.
        for (int i = Entries.Count - 1; i >= 0 && !hasMore; i--)
        {
            Entry e = Entries[i];
            if ((cat != 0 && (int)e.Category != cat) || (before > 0 && e.Id >= before)) continue;
            if (page.Count < count) page.Add(e);
            else hasMore = true;
        }
        ZPackage r = new();
        r.Write(cat);
        r.Write(before);
        r.Write(page.Count);
        foreach (Entry e in page) e.Write(r);
        r.Write(hasMore);
        // The stats ride along with the first page only.
        r.Write(before == 0);
        if (before == 0) Stats().Write(r);
        ZRoutedRpc.instance.InvokeRoutedRPC(sender, Rpc.Page, r);
    }

    public static void RPC_Admin(long sender, string line)
    {
        if (!Ready) return;
        // Splits at the first space only, so the words of an added verse stay together.
        string[] words = (line ?? "").Trim().Split(new[] { ' ' }, 2);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        string answer;
        // The admin check comes first, so a non-admin gets no other answer.
        if (!Rpc.IsAdminSender(sender)) answer = "Only server admins may carve the saga.";
        else if (words[0] == "add" && rest.Length > 0)
        {
            // The resolved name goes into the verse as its second argument.
            Rpc.Resolve(sender, out _, out string name);
            answer = "Carved verse #" + Record("skald", rest, name).Id + ".";
        }
        else if (words[0] == "del")
        {
            answer = !long.TryParse(rest, out long id) ? "Not a verse id: " + rest
                : Entries.RemoveAll(e => e.Id == id) > 0 ? "Verse #" + id + " removed." : "No verse #" + id + ".";
            _dirty = true;
        }
        else if (words[0] == "last")
        {
            // Without a number, the last ten are shown, newest first, with tags stripped.
            int n = int.TryParse(rest, out int given) ? given : 10;
            answer = string.Join("\n", Entries.Skip(Math.Max(0, Entries.Count - n)).Reverse()
                .Select(e => "#" + e.Id + " " + Strip(SagaText.Verse(e, false))));
        }
        else answer = new SagaAdminCommand().Help;
        ZRoutedRpc.instance.InvokeRoutedRPC(sender, Rpc.Msg, answer);
    }

    private static SagaStats Stats()
    {
        // Since is the oldest verse still kept, so it moves forward as old verses are trimmed.
        SagaStats s = new()
        {
            Day = Day(), Verses = Entries.Count, Heroes = Heroes.Count, BossKills = BossKills.Values.Sum(),
            Since = Entries.Count > 0 ? Entries[0].Ticks : 0
        };
        Top(s.TopBosses, h => h.Bosses);
        Top(s.TopDeaths, h => h.Deaths);
        Top(s.TopFirsts, h => h.Firsts);
        s.Bosses.AddRange(BossKills.OrderByDescending(kv => kv.Value));
        return s;
    }

    /// <summary>
    /// Takes up to five heroes with a count above zero, highest first.
    /// </summary>
    private static void Top(List<KeyValuePair<string, int>> board, Func<Hero, int> count) =>
        board.AddRange(Heroes.Values.Where(h => count(h) > 0).OrderByDescending(count).Take(5)
            .Select(h => new KeyValuePair<string, int>(h.Name, count(h))));
}
