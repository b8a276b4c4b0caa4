/*
 * Turns stored ledger entries into localized rich-text lines for the saga list. Verse switches on
 * the entry's kind, reads its positional Arg values, wraps names in bold through Who, and passes
 * the arguments to Variant, which picks one of up to eight numbered phrasings by the entry id.
 * Header builds the coloured day, category and local-time line shown above each verse. Every
 * method takes the language flag as a parameter rather than storing it, so one call renders in
 * either language.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Chronicles
{
    /// <summary>
    /// The verses of the saga: each ledger entry told as words, with the
    /// card's header (day, kind and time).
    /// </summary>
    internal static class SagaText
    {
        /// <summary>
        /// Tag colours indexed by the entry's category number in Header, so a category cast to int
        /// must fall in 0..7 for this table's eight entries.
        /// </summary>
        public static readonly string[] CatColor = {
            "#E8D9B0",
            "#E86A4A",
            "#A9A2C8",
            "#7FC7E8",
            "#F2C14E",
            "#8FD16A",
            "#D9A066",
            "#C8B88A",
        };

        /// <summary>
        /// One entry told as a verse. The phrase is chosen from the key's
        /// variants by the entry's id, so the same entry always reads the same.
        /// </summary>
        public static string Verse(Entry e, bool pl)
        {
            // Binds the entry id into every variant lookup, so the cases below only name a key and
            // its arguments.
            Func<string, object[], string> v = delegate (string key, object[] a)
            {
                return Variant(pl, key, e.Id, a);
            };
            switch (e.Kind)
            {
                case "boss":
                    {
                        string who = Who(Refs.Text(e.Arg(0)));
                        // Arg(2) holds the participants one per line; blank lines are dropped
                        // before counting, so a lone name picks the solo key. Arg(3) becomes 0
                        // when it is not a number.
                        string[] folk = e.Arg(2).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        int w = Int(e.Arg(3));
                        object[] a = { who, Names(folk, pl), w, Ord(w, pl) };
                        // A first kill uses the single v_boss_first phrase through Loc.Get, so no
                        // variant is chosen for it.
                        if (e.Arg(4) == "1")
                        {
                            return Loc.Get(pl, "v_boss_first", a);
                        }
                        return v(folk.Length == 1 ? "v_boss_solo" : "v_boss", a);
                    }
                case "death":
                    {
                        string kind = e.Arg(1);
                        string foe = Refs.Text(e.Arg(2));
                        object[] a = { Who(e.Arg(0)), BiomeIn(e.Arg(4), pl), foe, Who(e.Arg(3)) };
                        string key = "v_d_" + kind;
                        // Falls back to v_d_other when the kind has no key_0 variant, or when a
                        // foe death has no readable foe name, e.g. kind "foe" with Arg(2)
                        // resolving to empty text.
                        if (!Loc.Has(pl, key + "_0") || (kind == "foe" && foe.Length == 0))
                        {
                            key = "v_d_other";
                        }
                        string verse = v(key, a);
                        // Arg(6) of "1" appends a milestone clause with Arg(5) as an ordinal, e.g.
                        // 100 becomes "100th" in English.
                        if (e.Arg(6) == "1")
                        {
                            verse += " " + Loc.Get(pl, "v_d_milestone", Ord(Int(e.Arg(5)), pl));
                        }
                        return verse;
                    }
                case "biome":
                    {
                        string nr = e.Arg(1);
                        object[] a = { Who(e.Arg(0)), BiomeIn(nr, pl), Loc.Get(pl, "bnom_" + nr) };
                        // Biome number 256 selects the ocean key; any other number selects the
                        // land key.
                        return v(nr == "256" ? "v_biome_ocean" : "v_biome_land", a);
                    }
                case "newcomer":
                    return v("v_newcomer", new object[] { Who(e.Arg(0)), Ord(Int(e.Arg(1)), pl) });
                case "raid":
                    {
                        string name = Refs.Text(e.Arg(2));
                        // When the reference yields nothing or a text starting with '[', the raw
                        // Arg(1) is shown instead.
                        if (name.Length == 0 || name[0] == '[')
                        {
                            name = e.Arg(1);
                        }
                        object[] a = { Who(e.Arg(0)), BiomeIn(e.Arg(3), pl), name };
                        // An empty Arg(0) means no named player, so the nobody key is used.
                        return v(e.Arg(0).Length > 0 ? "v_raid" : "v_raid_nobody", a);
                    }
                case "god_chosen":
                case "god_legend":
                    return v("v_" + e.Kind, new object[] {
                        Who(e.Arg(0)), God(e.Arg(1), pl, false), God(e.Arg(1), pl, true) });
                case "blot_end":
                    return v("v_blot_end", new object[] {
                        God(e.Arg(0), pl, false), God(e.Arg(0), pl, true), e.Arg(1) });
                case "blot_failed":
                    return v("v_blot_failed", new object[] {
                        God(e.Arg(0), pl, false), God(e.Arg(0), pl, true), e.Arg(1), e.Arg(2) });
                case "guild_found":
                case "guild_banner":
                    return v("v_" + e.Kind, new object[] { Who(e.Arg(0)), e.Arg(1), e.Arg(2) });
                case "guild_level":
                case "guild_disband":
                    return v("v_" + e.Kind, new object[] { e.Arg(0), e.Arg(1), e.Arg(2) });
                case "guild_ach":
                    return v("v_guild_ach", new object[] { e.Arg(0), e.Arg(1), Refs.Text(e.Arg(2)) });
                case "vv_saga":
                case "vv_tier":
                    return v("v_" + e.Kind, new object[] { Who(e.Arg(0)), Refs.Text(e.Arg(1)) });
                case "vv_tales":
                    return v("v_vv_tales", new object[] { Who(e.Arg(0)) });
                case "skald":
                    // Uses Loc.Get directly, so skald lines have no numbered variants; the
                    // anonymous key drops the player argument.
                    return e.Arg(1).Length > 0
                        ? Loc.Get(pl, "v_skald", new object[] { e.Arg(0), Who(e.Arg(1)) })
                        : Loc.Get(pl, "v_skald_anon", new object[] { e.Arg(0) });
                case "api":
                    // the server's own words, given in both languages
                    return pl ? e.Arg(1) : e.Arg(0);
                default:
                    // Unknown kinds show the kind string itself instead of failing.
                    return e.Kind;
            }
        }

        /// <summary>
        /// The header of a card: day, kind, and the hour the deed was done.
        /// </summary>
        public static string Header(Entry e, bool pl)
        {
            int cat = (int)e.Category;
            // Ticks are taken as UTC and shown in the machine's local time zone.
            string hour = new DateTime(e.Ticks, DateTimeKind.Utc).ToLocalTime()
                .ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            return "<color=#C8A060>" + Loc.Get(pl, "day", e.Day) + "</color>" +
                " · <color=" + CatColor[cat] + ">" + Loc.Get(pl, "cat_" + cat) + "</color>" +
                " · <color=#8A8272>" + hour + "</color>";
        }

        /// <summary>
        /// The key's phrase for THIS entry — variants "key_0", "key_1"… are
        /// CHOSEN by the entry's own id, so the same entry cuts the same
        /// card always, while phrases differ from entry to entry. A key
        /// with no variants is told as whole.
        /// </summary>
        private static string Variant(bool pl, string key, long id, object[] args)
        {
            // Counts consecutive variants key_0, key_1 and so on, stopping at the first gap or at
            // eight. With three variants and id 7, 7 % 3 = 1 picks key_1; the same id always gives
            // the same choice, and with no variants the bare key is used.
            int n = 0;
            while (n < 8 && Loc.Has(pl, key + "_" + n))
            {
                n++;
            }
            return n == 0
                ? Loc.Get(pl, key, args)
                : Loc.Get(pl, key + "_" + (Math.Abs(id) % n), args);
        }

        private static string Who(string name)
        {
            // Null or empty names stay empty rather than producing an empty bold tag.
            return string.IsNullOrEmpty(name) ? "" : "<b>" + name + "</b>";
        }

        public static string Names(string[] names, bool pl)
        {
            // Empty names are skipped; none left gives "?", one is returned alone, and a, b, c
            // becomes "a, b and c" with each name bolded and the localized conjunction.
            List<string> folk = new List<string>();
            foreach (string f in names)
            {
                if (!string.IsNullOrEmpty(f))
                {
                    folk.Add(Who(f));
                }
            }
            if (folk.Count == 0)
            {
                return "?";
            }
            if (folk.Count == 1)
            {
                return folk[0];
            }
            // the last is joined with "and"/"i", the rest with commas
            return string.Join(", ", folk.GetRange(0, folk.Count - 1).ToArray()) +
                " " + Loc.Get(pl, "and") + " " + folk[folk.Count - 1];
        }

        private static string BiomeIn(string biome, bool pl)
        {
            string key = "bin_" + biome;
            // Unknown biome numbers fall back to the bin_0 phrase.
            return Loc.Has(pl, key) ? Loc.Get(pl, key) : Loc.Get(pl, "bin_0");
        }

        private static string God(string id, bool pl, bool genitive)
        {
            string key = (genitive ? "godg_" : "god_") + id;
            // Unknown god ids are shown as the raw id, in both the plain and the genitive form.
            return Loc.Has(pl, key) ? Loc.Get(pl, key) : id;
        }

        public static string Ord(int n, bool pl)
        {
            // Polish ordinals are the number followed by a period, e.g. 3 becomes "3.".
            if (pl)
            {
                return n + ".";
            }
            // English uses th for 11 to 13 in the last two digits, so 112 gives "112th" while 21
            // gives "21st" and 102 gives "102nd".
            int m = n % 100;
            if (m >= 11 && m <= 13)
            {
                return n + "th";
            }
            switch (n % 10)
            {
                case 1: return n + "st";
                case 2: return n + "nd";
                case 3: return n + "rd";
                default: return n + "th";
            }
        }

        private static int Int(string s)
        {
            int v;
            // Missing or non-numeric text becomes 0.
            return int.TryParse(s, out v) ? v : 0;
        }

    }
}
