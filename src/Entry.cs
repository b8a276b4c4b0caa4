using System;
using System.Collections.Generic;

namespace Chronicles;

// The saga's categories, in the order of the window's tabs.
public enum Cat { All, Battles, Fallen, Explorers, Gods, Guilds, Villages, Skald }

// One line in a world's chronicle: a kind plus its arguments.
public class Entry
{
  public long Id;
  public long Ticks;
  public int Day;
  public string Kind = "";
  public string[] A = new string[0];

  /// <summary>
  /// Never returns null: an index outside A or a null slot reads as "".
  /// </summary>
  public string Arg(int i) => i >= 0 && i < A.Length ? (A[i] ?? "") : "";

  // The display category. The fixed kinds carry their own; the API one
  // without a valid category falls into The Skald, the free voice.
  public Cat Category
  {
    get
    {
      // Arg(2) must equal a category's lowercased enum name, so "gods" gives Cat.Gods. Cat.All is
      // never accepted, so an API line cannot file itself under All.
      if (Kind == "api")
        foreach (Cat c in Enum.GetValues(typeof(Cat)))
          if (c != Cat.All && c.ToString().ToLowerInvariant() == Arg(2)) return c;
      return CategoryOf(Kind);
    }
  }

  public static Cat CategoryOf(string kind)
  {
    switch (kind)
    {
      case "boss": case "raid": return Cat.Battles;
      case "death": return Cat.Fallen;
      case "biome": case "newcomer": return Cat.Explorers;
      case "god_chosen": case "god_legend": case "blot_end": case "blot_failed": return Cat.Gods;
      case "guild_found": case "guild_level": case "guild_ach": case "guild_banner": case "guild_disband": return Cat.Guilds;
      case "vv_saga": case "vv_tales": case "vv_tier": return Cat.Villages;
      default: return Cat.Skald; // api, and anything unknown
    }
  }

  // Network form of an entry.
  public void Write(ZPackage p)
  {
    // Read takes these fields back in exactly this order, so the two must change together.
    p.Write(Id); p.Write(Ticks); p.Write(Day); p.Write(Kind ?? "");
    p.Write(A.Length);
    foreach (var a in A) p.Write(a ?? "");
  }
  public static Entry Read(ZPackage p)
  {
    var e = new Entry { Id = p.ReadLong(), Ticks = p.ReadLong(), Day = p.ReadInt(), Kind = p.ReadString() };
    // At most 32 arguments are kept from a package.
    int n = Math.Min(p.ReadInt(), 32);
    e.A = new string[n];
    for (int i = 0; i < n; i++) e.A[i] = p.ReadString();
    return e;
  }
}

// Per-character standing, enough for the module's own wall of glory.
public class Hero
{
  public long Pid;
  public string Name = "";
  public int Bosses, Deaths, Firsts;
  public long Joined;
  public long LastDeathVerse;

  public void Write(ZPackage p)
  {
    // Field order here must match Read below.
    p.Write(Pid); p.Write(Name ?? ""); p.Write(Bosses); p.Write(Deaths); p.Write(Firsts);
    p.Write(Joined); p.Write(LastDeathVerse);
  }
  public static Hero Read(ZPackage p) => new Hero
  {
    Pid = p.ReadLong(), Name = p.ReadString(), Bosses = p.ReadInt(), Deaths = p.ReadInt(), Firsts = p.ReadInt(),
    Joined = p.ReadLong(), LastDeathVerse = p.ReadLong()
  };
}

// The small shared aggregate behind the saga pages and the signboard.
// Rankings stay small lists and are capped when they are read.
public class SagaStats
{
  public int Day, Verses, Heroes, BossKills;
  public long Since;
  public readonly List<KeyValuePair<string, int>> TopBosses = new List<KeyValuePair<string, int>>();
  public readonly List<KeyValuePair<string, int>> TopDeaths = new List<KeyValuePair<string, int>>();
  public readonly List<KeyValuePair<string, int>> TopFirsts = new List<KeyValuePair<string, int>>();
  public readonly List<KeyValuePair<string, int>> Bosses = new List<KeyValuePair<string, int>>();

  public void Write(ZPackage p)
  {
    p.Write(Day); p.Write(Verses); p.Write(Heroes); p.Write(BossKills); p.Write(Since);
    // The four rankings go out in this fixed order, each as a count followed by name/value pairs.
    // Read walks the same array order.
    foreach (var rows in new[] { TopBosses, TopDeaths, TopFirsts, Bosses })
    {
      p.Write(rows.Count);
      foreach (var r in rows) { p.Write(r.Key ?? ""); p.Write(r.Value); }
    }
  }
  public static SagaStats Read(ZPackage p)
  {
    var s = new SagaStats { Day = p.ReadInt(), Verses = p.ReadInt(), Heroes = p.ReadInt(),
      BossKills = p.ReadInt(), Since = p.ReadLong() };
    foreach (var rows in new[] { s.TopBosses, s.TopDeaths, s.TopFirsts, s.Bosses })
    {
      // At most 64 rows are kept per ranking.
      int n = Math.Min(p.ReadInt(), 64);
      for (int i = 0; i < n; i++) rows.Add(new KeyValuePair<string, int>(p.ReadString(), p.ReadInt()));
    }
    return s;
  }
}
