// Stand-ins for the sister mods Gods, Guilds and Vikings Village: only the members the plug-in
// patches and reads, announcing to the console as the mods would, with a few words of their own.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Mods
{
    // Each mod's words in English and Polish, after the game's language; an unknown key is echoed.
    internal static class Words
    {
        public static string T(Dictionary<string, string[]> words, string key) =>
            words.TryGetValue(key, out string[] w) ? w[Localization.instance.GetSelectedLanguage() == "Polish" ? 1 : 0] : key;

        // An "@key" argument is one of the mod's own words.
        public static void Announce(string mod, Dictionary<string, string[]> words, string key, object[] args)
        {
            object[] shown = System.Array.ConvertAll(args ?? new object[0], a => a is string s && s.StartsWith("@") ? T(words, s.Substring(1)) : a);
            System.Console.WriteLine("[" + mod + "] " + string.Format(T(words, key), shown));
        }
    }
}

namespace Gods
{
    public static class Loc
    {
        internal static readonly Dictionary<string, string[]> Words = new()
        {
            ["announce_chosen"] = new[] { "{0} is now one of the Chosen of {1}!", "{0} jest teraz jednym z Wybranych {1}!" },
            ["announce_legend"] = new[] { "{0} has become a Legend of {1}!", "{0} zostaje Legendą {1}!" },
            ["blot_end"] = new[] { "The Blót of {0} is over: {1} Vikings brought gifts.", "Blót ku czci {0} dobiegł końca: dary złożyło {1} Wikingów." },
            ["blot_failed"] = new[] { "The Blót of {0} failed: gifts worth {1} of {2}.", "Blót ku czci {0} nie powiódł się: dary warte {1} z {2}." },
            ["godg_odin"] = new[] { "Odin", "Odyna" }, ["godg_thor"] = new[] { "Thor", "Thora" }, ["godg_freya"] = new[] { "Freyja", "Frei" },
        };
        public static string T(string key) => Mods.Words.T(Words, key);
    }

    public static class GodsServer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AnnounceAll(string key, object[] args) => Mods.Words.Announce("Gods", Loc.Words, key, args);
    }
}

namespace VikingsVillage
{
    public static class Loc
    {
        internal static readonly Dictionary<string, string[]> Words = new()
        {
            ["announce_saga"] = new[] { "{0} closed a chapter of the village saga.", "{0} zamyka rozdział sagi wioski." },
            ["announce_all_tales"] = new[] { "{0} has heard every tale.", "{0} zna każdą opowieść." },
            ["announce_tier"] = new[] { "The villagers now call {0}: {1}.", "Mieszkańcy nazywają teraz {0}: {1}." },
            ["tier_kin"] = new[] { "Kin of the Village", "Krewniak Wioski" },
            ["tier_hero"] = new[] { "Hero of the Village", "Bohater Wioski" },
            ["quest_q_harvest"] = new[] { "The Long Harvest", "Długie żniwa" },
        };
        public static string T(string key) => Mods.Words.T(Words, key);
    }

    public static class VillageServer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AnnounceAll(string key, object[] args) => Mods.Words.Announce("Vikings Village", Loc.Words, key, args);
    }

    public class Quest
    {
        public string Id, Title;
    }

    // The village's content in force: its quests.
    public class Content
    {
        public static Content Current = new Content();
        private readonly List<Quest> _quests = new()
        {
            new Quest { Id = "q_harvest", Title = "The Long Harvest" },
            new Quest { Id = "q_wolves", Title = "Wolves at the Gate" },
        };
        public Quest Quest(string id) => _quests.Find(q => q.Id == id);
    }

    public static class QuestText
    {
        // A quest's title in the game's language, where the village has words for it.
        public static string Title(Quest quest)
        {
            string key = "quest_" + quest.Id, title = Loc.T(key);
            return title != key ? title : null;
        }
    }
}

namespace Guilds
{
    public static class Loc
    {
        internal static readonly Dictionary<string, string[]> Words = new()
        {
            ["ach_iron_tally"] = new[] { "The Iron Tally", "Żelazny Rachunek" },
            ["ach_first_blood"] = new[] { "First Blood", "Pierwsza krew" },
        };
        public static string T(string key) => Mods.Words.T(Words, key);
    }

    public class Guild
    {
        public string Name = "", Tag = "";

        // Kinds: 0 founded, 18 level, 19 joined, 20 achievement, 21 left, 22 banner.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddLog(int kind, string member, string target, string detail, long number, string key) =>
            System.Console.WriteLine("[Guilds] [" + Tag + "] log " + kind + " " + member + " " + number + " " + key);
    }

    public static class GuildServer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DisbandGuild(Guild guild) => System.Console.WriteLine("[Guilds] [" + guild.Tag + "] " + guild.Name + " is disbanded.");
    }
}
