/*
 * Sends events from the Gods, Guilds and VikingsVillage mods through their own announce and log
 * calls, then checks which of them the saga keeps as verses and how those verses read. It then
 * checks how texts keyed to those mods are resolved, first with the mods' lookups in place and
 * then without them.
 */
using System.Linq;
using System.Reflection;
using Guilds;
using Xunit;

namespace Chronicles.Tests;

public class IntegrationsTests : WorldTest
{
  /// <summary>
  /// Saga returns a category newest first, so reversing it gives the verses in the order they were
  /// written; each text goes through SagaServer.Strip before it is compared.
  /// </summary>
  static string[] Verses(Cat cat) => Saga((int)cat).Select(e => SagaServer.Strip(SagaText.Verse(e, false))).Reverse().ToArray();

  [Fact]
  public void TheSisterModsEventsBecomeVerses()
  {
    Gods.GodsServer.AnnounceAll("announce_chosen", new object[] { "Ragnar", "@godg_odin" });
    Gods.GodsServer.AnnounceAll("blot_failed", new object[] { "@godg_freya", 3, 10 });
    // The expected Gods list has only two verses, so this favour announcement adds none.
    Gods.GodsServer.AnnounceAll("announce_favour", new object[] { "Ragnar" });
    Guild wolves = new() { Name = "Iron Wolves", Tag = "IW" };
    wolves.AddLog(0, "Ragnar", "", "", 0, "founded");
    wolves.AddLog(18, "Ragnar", "", "", 3, "level");
    wolves.AddLog(20, "Ragnar", "", "", 3, "iron_tally");
    // Of these logs, only the founding, the level, the iron tally and Ragnar's banner appear
    // below; first blood, Bjorn's banner and his joining give no verse.
    wolves.AddLog(20, "Ragnar", "", "", 2, "first_blood");
    wolves.AddLog(22, "Ragnar", "", "", 0, "banner");
    wolves.AddLog(22, "Bjorn", "", "", 0, "banner");
    wolves.AddLog(19, "Bjorn", "", "", 0, "joined");
    GuildServer.DisbandGuild(wolves);
    VikingsVillage.VillageServer.AnnounceAll("announce_saga", new object[] { "Ragnar", "#q:q_harvest" });
    VikingsVillage.VillageServer.AnnounceAll("announce_tier", new object[] { "Ragnar", "@tier_hero" });
    Frames();

    Assert.Equal(new[] {
      "Ragnar has joined the Chosen of Odin. The god's gaze rests upon them.",
      "The Blót of Freyja ended with gifts worth 3 of the 10 the god demanded. Freyja turned away, disappointed." }, Verses(Cat.Gods));
    Assert.Equal(new[] {
      "Ragnar founded the guild [IW] Iron Wolves. A new banner rises over Valteren.",
      "The guild [IW] Iron Wolves grows in strength and reaches level 3.",
      "The guild [IW] Iron Wolves earned golden glory: The Iron Tally.",
      "Ragnar planted the banner of [IW] Iron Wolves and claimed the land around it.",
      "The guild [IW] Iron Wolves is no more. Its banner has been lowered." }, Verses(Cat.Guilds));
    Assert.Equal(new[] {
      "Ragnar closed a chapter of the village saga: The Long Harvest.",
      "The villagers now call Ragnar by a new name: Hero of the Village." }, Verses(Cat.Villages));
  }

  [Fact]
  public void DeferredTextsAreResolvedByTheModOrMadeReadable()
  {
    Localization.instance.SetLanguage("Polish");
    Assert.Equal("Żelazny Rachunek", Refs.Text("~guilds:ach_iron_tally"));
    Assert.Equal("Długie żniwa", Refs.Text("~vvq:q_harvest"));
    Localization.instance.SetLanguage("English");
    Assert.Equal("Wolves at the Gate", Refs.Text("~vvq:q_wolves"));
    Assert.Equal("Lost hoard", Refs.Text("~guilds:ach_lost_hoard"));
    Assert.Equal("[enemy_troll]", Refs.Text("$enemy_troll"));

    // Without the mods, every deferred text is made readable from its key.
    FieldInfo[] found = typeof(Refs).GetFields(BindingFlags.Static | BindingFlags.NonPublic).Where(f => f.Name != "_looked").ToArray();
    object[] kept = found.Select(f => f.GetValue(null)).ToArray();
    foreach (FieldInfo f in found) f.SetValue(null, null);
    try
    {
      // The expected texts drop the first part of the key, turn underscores into spaces and
      // capitalise the first letter: ach_iron_tally gives Iron tally and tier_kin gives Kin.
      Assert.Equal("Iron tally", Refs.Text("~guilds:ach_iron_tally"));
      Assert.Equal("Harvest", Refs.Text("~vvq:q_harvest"));
      Assert.Equal("Kin", Refs.Text("~vv:tier_kin"));
    }
    finally
    {
      for (int i = 0; i < found.Length; i++) found[i].SetValue(null, kept[i]);
    }
  }
}
