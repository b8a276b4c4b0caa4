/*
 * Tests the server side of the saga: boss kills, deaths, explorers and raids become entries in
 * their categories, pages are served newest first, admins edit verses by console or RPC, and the
 * saga is saved, reloaded and trimmed with the world. Other mods write through ChronicleApi.
 * Entries are read back through Saga, newest first, and their argument arrays are compared
 * directly.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using Xunit;

namespace Chronicles.Tests;

public class SagaServerTests : WorldTest
{
  /// <summary>
  /// Spawns a character flagged as a boss under the Eikthyr name key, so that its death counts as a
  /// boss kill.
  /// </summary>
  static Character Boss(Vector3 at)
  {
    Character boss = Host.Spawn<Character>("Eikthyr", at);
    boss.m_boss = true;
    boss.m_name = "$enemy_eikthyr";
    return boss;
  }

  [Fact]
  public void ABossKillIsSharedByThoseInRangeAndCounted()
  {
    // Bjorn at 10 units shares the kill while Far at 500 does not, so the sharing range lies
    // between the two.
    Host.Join("Bjorn", new Vector3(10f, 0f, 0f));
    Host.Join("Far", new Vector3(500f, 0f, 0f));
    Boss(Vector3.zero).OnDeath();
    Frames();
    // This second kill becomes battles[0] and the first kill battles[1]; the fourth argument goes
    // from 1 to 2 and the fifth from 1 to 0.
    Boss(Vector3.zero).OnDeath();
    List<Entry> battles = Saga((int)Cat.Battles);

    Assert.Equal(new[] { "$enemy_eikthyr", "Eikthyr", "Ragnar\nBjorn", "1", "1" }, battles[1].A);
    Assert.Equal(new[] { "2", "0" }, battles[0].A.Skip(3));
    Assert.Equal(new[] { "Ragnar 2", "Bjorn 2" }, SagaClient.Stats.TopBosses.Select(kv => kv.Key + " " + kv.Value));
    Assert.Equal(2, SagaClient.Stats.BossKills);

    // With nobody in range, the glory goes to its killer alone.
    Boss(new Vector3(-1000f, 0f, 0f)).OnDeath();
    Assert.Equal("Ragnar", Saga((int)Cat.Battles)[0].Arg(2));
  }

  /// <summary>
  /// Counts the fallen entries, applies a hit with the given cause and attacker to Me, and runs
  /// frames. It returns the newest entry only if the count grew, so null means the death gave no
  /// verse.
  /// </summary>
  Entry Die(HitData.HitType cause, Character by = null)
  {
    int before = Saga((int)Cat.Fallen).Count;
    Me.Damage(new HitData { m_hitType = cause, m_attacker = by });
    Frames();
    List<Entry> fallen = Saga((int)Cat.Fallen);
    return fallen.Count > before ? fallen[0] : null;
  }

  [Fact]
  public void DeathsFollowTheRulesOfTheSettings()
  {
    // Starting rules: a 90-minute cooldown, no hourly limit while it is 0, zero chance for common
    // causes, and a milestone at the first death.
    Set(Plugin.DeathCooldownMinutes, 90f);
    Set(Plugin.DeathVersesPerHour, 0);
    Set(Plugin.DeathChance, 0f);
    Set(Plugin.DeathMilestones, "1");
    Character neck = Host.Spawn<Character>("Neck", Vector3.zero);
    Character troll = Host.Spawn<Character>("Troll", Vector3.zero);
    Player bjorn = Host.Spawn<Player>("Player", Vector3.zero);
    bjorn.m_playerName = "Bjorn";

    // A milestone passes the rules and starts no cooldown: the Tree below is still written.
    Assert.Equal("1", Die(HitData.HitType.Fall).Arg(6));
    Set(Plugin.DeathMilestones, "");

    // Notable: a common cause rolls the chance, a rare one passes, a foe and the unknown do not.
    Assert.Null(Die(HitData.HitType.Fall));
    Assert.Equal("env13", Die(HitData.HitType.Tree).Arg(1));
    Set(Plugin.DeathCooldownMinutes, 0f);
    Assert.Null(Die(HitData.HitType.EnemyHit, troll));
    Assert.Null(Die(HitData.HitType.Undefined));
    Assert.Equal("weak", Die(HitData.HitType.EnemyHit, neck).Arg(1));
    // This is the seventh death, so the sixth argument is 7; the last argument is 0 here, where it
    // was 1 for the first death's milestone.
    Assert.Equal(new[] { "Ragnar", "pvp", "", "Bjorn", "1", "7", "0" }, Die(HitData.HitType.PlayerHit, bjorn).A);
    Set(Plugin.DeathChance, 1f);
    Assert.Equal("env3", Die(HitData.HitType.Fall).Arg(1));

    // All: every death; Off: none, though the deaths are still counted.
    Set(Plugin.Deaths, DeathMode.All);
    Assert.Equal("foe", Die(HitData.HitType.EnemyHit, troll).Arg(1));
    Set(Plugin.Deaths, DeathMode.Off);
    Assert.Null(Die(HitData.HitType.Tree));
    // Ten deaths so far, counted even under Off and even when a death gave no verse.
    Assert.Equal(new KeyValuePair<string, int>("Ragnar", 10), SagaClient.Stats.TopDeaths[0]);

    // The limits: five verses this hour already, a cooldown per Viking; a milestone passes both
    // and counts toward neither, so a sixth verse an hour still comes.
    Set(Plugin.Deaths, DeathMode.Notable);
    Set(Plugin.DeathVersesPerHour, 5);
    // The counted verses this hour are env13, weak, pvp, env3 and foe, five in all, so a limit of
    // 5 blocks this one; the first death's milestone verse is not among them.
    Assert.Null(Die(HitData.HitType.Tree));
    Set(Plugin.DeathVersesPerHour, 0);
    Set(Plugin.DeathCooldownMinutes, 90f);
    Assert.Null(Die(HitData.HitType.Tree));
    Set(Plugin.DeathVersesPerHour, 5);
    Set(Plugin.DeathMilestones, "13");
    // This is the thirteenth death, which matches the milestone, so even a troll's kill under
    // Notable gives a verse, with 13 as its sixth argument.
    Entry milestone = Die(HitData.HitType.EnemyHit, troll);
    Assert.Equal(new[] { "foe", "13", "1" }, new[] { milestone.Arg(1), milestone.Arg(5), milestone.Arg(6) });
    Set(Plugin.DeathVersesPerHour, 6);
    Set(Plugin.DeathCooldownMinutes, 0f);
    // Only five verses are counted, because the milestone is left out, so a limit of 6 lets this
    // one through.
    Assert.Equal("env13", Die(HitData.HitType.Tree).Arg(1));
  }

  [Fact]
  public void ExplorersAreTheFirstInABiomeAndEachNewcomer()
  {
    Me.OnSpawned(true);
    Frames();
    Me.OnSpawned(true);
    ZNetPeer bjorn = Host.Join("Bjorn", Vector3.zero);
    // Ragnar's first spawn and Bjorn's hello each give a newcomer verse; Ragnar's second spawn
    // gives none.
    ZRoutedRpc.instance.Deliver(bjorn.m_uid, Rpc.Hello, true);
    // Without the Valkyrie a first arrival is no newcomer.
    ZRoutedRpc.instance.Deliver(Host.Join("Sven", Vector3.zero).m_uid, Rpc.Hello, false);
    Me.AddKnownBiome(new BiomeSector(Heightmap.Biome.Swamp));
    Frames();
    // Bjorn reaching the Swamp after Ragnar gives no second biome verse.
    ZRoutedRpc.instance.Deliver(bjorn.m_uid, Rpc.Biome, (int)Heightmap.Biome.Swamp);
    Frames();

    Assert.Equal(new[] { "biome Ragnar 2", "newcomer Bjorn 2", "newcomer Ragnar 1" },
      Saga((int)Cat.Explorers).Select(e => e.Kind + " " + string.Join(" ", e.A)));
  }

  [Fact]
  public void ARaidNamesTheVikingItCameFor()
  {
    Host.Join("Bjorn", new Vector3(300f, 0f, 0f));
    WorldGenerator.instance.m_biome = Heightmap.Biome.Plains;
    RandEventSystem.instance.SetRandomEvent(new RandomEvent { m_name = "foresttrolls", m_startMessage = "$event_foresttrolls" },
      new Vector3(290f, 0f, 0f));
    Frames();
    Assert.Equal(new[] { "Bjorn", "foresttrolls", "$event_foresttrolls", "16" }, Saga((int)Cat.Battles).Single().A);
  }

  [Fact]
  public void PagesComeNewestFirstByCategory()
  {
    for (int i = 1; i <= 45; i++) ChronicleApi.Write("battles", "Battle " + i, "");
    ChronicleApi.Write("skald", "A song", "Pieśń");
    Assert.Equal("A song", Assert.Single(Saga((int)Cat.Skald)).Arg(0));

    List<Entry> battles = Saga((int)Cat.Battles);
    // Only a first page of 40 is loaded, newest first; asking for more brings all 45, with the
    // oldest last and nothing left to load.
    Assert.Equal(40, battles.Count);
    Assert.True(SagaClient.HasMore);
    Assert.Equal("Battle 45", battles[0].Arg(0));
    SagaClient.Request((int)Cat.Battles, true);
    Frames();
    Assert.Equal(45, SagaClient.Loaded.Count);
    Assert.Equal("Battle 1", SagaClient.Loaded[44].Arg(0));
    Assert.False(SagaClient.HasMore);
    Assert.Equal(46, SagaClient.Stats.Verses);
  }

  string Admin(string line)
  {
    string shown = Shown(() => { Console.instance.TryRunCommand(line); Frames(); });
    // Keeps only the console lines and cuts their ten-character [Console] prefix.
    return string.Join("\n", shown.Split('\n').Where(l => l.StartsWith("[Console] ")).Select(l => l.Substring(10).TrimEnd()));
  }

  [Fact]
  public void AdminsAddDeleteAndListVersesAndOthersAreRefused()
  {
    Assert.Equal("Carved verse #1.", Admin("saga add The mead ran dry"));
    Assert.Equal(new[] { "The mead ran dry", "Ragnar" }, Saga().Single().A);
    Admin("saga add Second");
    Assert.Equal("#2 The skald Ragnar carves: Second", Admin("saga last 1"));
    Assert.Equal("Verse #1 removed.", Admin("saga del 1"));
    Assert.Equal("No verse #1.", Admin("saga del 1"));
    Assert.Equal("Not a verse id: x", Admin("saga del x"));
    Assert.StartsWith("Chronicles of Northarun (server admins)", Admin("saga add"));

    ZNetPeer loki = Host.Join("Loki", Vector3.zero), thor = Host.Join("Thor", Vector3.zero);
    // The admin list may hold the bare id of a prefixed host name.
    ZNet.instance.m_adminList.Add(thor.m_socket.GetHostName().Substring("Steam_".Length));
    ZRoutedRpc.instance.Deliver(loki.m_uid, Rpc.Admin, "del 2");
    ZRoutedRpc.instance.Deliver(thor.m_uid, Rpc.Admin, "add Thunder");
    Frames();
    Assert.Contains(ZRoutedRpc.instance.m_remoteCalls, c => c.Target == loki.m_uid && (string)c.Args[0] == "Only server admins may carve the saga.");
    Assert.Equal(new[] { "Thunder Thor", "Second Ragnar" }, Saga().Select(e => string.Join(" ", e.A)));
  }

  [Fact]
  public void TheSagaIsSavedWithTheWorldAndTrimmed()
  {
    string world = ZNet.instance.GetWorldName();
    Set(Plugin.MaxEntries, 100);
    for (int i = 1; i <= 103; i++) SagaServer.Record("skald", "Verse " + i, "");
    Me.OnSpawned(true);
    Frames();
    Host.Leave();
    Assert.False(ChronicleApi.IsReady());

    Host.StartWorld(world, "Ragnar");
    // The 103 recorded verses and the newcomer verse from Ragnar's spawn used ids up to 104, so
    // the next write gets 105; with the cap at 100, only 100 verses are kept.
    Assert.Equal(105, ChronicleApi.Write("skald", "After", ""));
    List<Entry> saga = Saga();
    Assert.Equal(100, SagaClient.Stats.Verses);
    Assert.Equal(new[] { "After", "Ragnar" }, saga.Take(2).Select(e => e.Arg(0)));
    Assert.Equal(1, SagaClient.Stats.Heroes);

    // A saga that can't be read is logged, and the world starts anew with an empty one.
    Host.Leave();
    string file = Path.Combine(Paths.ConfigPath, "Chronicles", world + ".saga");
    // Cutting the file to its first 200 bytes makes it unreadable, and ids then start again at 1.
    File.WriteAllBytes(file, File.ReadAllBytes(file)[..200]);
    Assert.Contains("[Error: Chronicles of Northarun] Could not read the saga", Shown(() => Host.StartWorld(world, "Ragnar")));
    Assert.Equal(1, ChronicleApi.Write("skald", "Anew", ""));
    Saga();
    Assert.Equal(1, SagaClient.Stats.Verses);
  }

  [Fact]
  public void OtherModsWriteThroughTheApi()
  {
    Assert.True(ChronicleApi.IsReady());
    // A write whose first text is empty returns 0 and adds nothing, even when a second text is
    // given.
    Assert.Equal(0, ChronicleApi.Write("gods", "", "nic"));
    long id = ChronicleApi.Write("Gods", "The gods smile", "");
    Entry e = Saga((int)Cat.Gods).Single();
    Assert.Equal(id, e.Id);
    // The category name is matched regardless of case and stored in lower case; with an empty
    // second text, the first text is repeated in its place.
    Assert.Equal(new[] { "The gods smile", "The gods smile", "gods" }, e.A);
    Assert.Equal(Cat.Skald, Entry.CategoryOf("api"));
  }
}
