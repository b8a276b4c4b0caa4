/*
 * Drives the saga window end to end through a runestone placed in the test world that WorldTest
 * provides. Each test writes verses through ChronicleApi or the saga console command and opens the
 * window by interacting with the stone. It then advances frames so the UI is built and reads every
 * Text under the front GUI by position. Clicks go through the Buttons found by their label, so tab
 * order and row layout are part of what is checked. Later tests cover rebuilding after a language
 * change and the announcements made when new verses arrive.
 */
using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Chronicles.Tests;

public class SagaWindowTests : WorldTest
{
  readonly RunestoneSaga _stone;

  public SagaWindowTests()
  {
    // The stone sits 2 m from the origin, inside the 7 m range that the first test relies on.
    _stone = Host.Place(Runestone.PrefabName, new Vector3(0f, 0f, 2f)).GetComponent<RunestoneSaga>();
  }

  /// <summary>
  /// GetComponentsInChildren returns texts in hierarchy order, so the indexes below are fixed
  /// positions: 2 is the title, 3 the header, 5 to 12 the tabs, and 13 onward the verses.
  /// </summary>
  static string[] Texts() => GUIManager.CustomGUIFront.GetComponentsInChildren<Text>().Select(t => SagaServer.Strip(t.text)).ToArray();

  /// <summary>
  /// First throws when no button carries the label, so a missing button fails the test instead of
  /// clicking nothing.
  /// </summary>
  static void Click(string label) => GUIManager.CustomGUIFront.GetComponentsInChildren<Button>()
    .First(b => Texts(b).Contains(label)).onClick.Invoke();

  static string[] Texts(Button b) => b.GetComponentsInChildren<Text>().Select(t => SagaServer.Strip(t.text)).ToArray();

  [Fact]
  public void TheRunestoneShowsTheSagaAndClosesOnEscape()
  {
    // The 41 battles plus the skald verse make the 42 verses counted in the header.
    for (int i = 1; i <= 41; i++) ChronicleApi.Write("battles", "Battle " + i, "");
    Console.instance.TryRunCommand("saga add The mead ran dry");
    Frames();
    Assert.EndsWith("The skald Ragnar carves: The mead ran dry", SagaServer.Strip(_stone.GetHoverText()));

    // The Use that opens the window does not close it.
    ZInput.Press("Use");
    Assert.True(_stone.Interact(Me, false, false));
    Frames();
    string[] shown = Texts();
    Assert.Equal("CHRONICLES OF VALTEREN", shown[2]);
    Assert.StartsWith("Day 1 · 42 verses", shown[3]);
    Assert.Equal(new[] { "All", "Battles", "Fallen", "Explorers", "Gods", "Guilds", "Villages", "Skald" }, shown.Skip(5).Take(8));
    Assert.Matches(@"^Day 1 · Skald · \d{4}-\d\d-\d\d \d\d:\d\d\nThe skald Ragnar carves: The mead ran dry$", shown[13]);
    Assert.EndsWith("Battle 41", shown[14]);
    // Verses fill indexes 13 to 52, so one page holds 40 of them: the skald verse and Battles 41
    // down to 3. The paging button follows them.
    Assert.Equal("Older verses…", shown[53]);
    Assert.StartsWith("Heroes of the saga", shown[54]);
    Assert.Contains("[Browser] " + Plugin.DiscordUrl, Shown(() => Click("Valteren")));

    Click("Older verses…");
    Frames();
    // Paging appends the remaining verses, so Battles 2 and 1 land at 53 and 54.
    Assert.EndsWith("Battle 1", Texts()[54]);
    Click("Skald");
    Frames();
    // The Skald tab leaves its single verse at 13 and the heroes block at 14.
    Assert.Equal("Heroes of the saga", Texts()[14].Split('\n')[0]);

    ZInput.Press("Escape");
    Frames(1);
    Assert.False(SagaUI.IsOpen);
    Assert.Empty(Texts());
    Assert.False(Menu.IsVisible());

    // Use again later, walking more than 7 m away and dying close it too.
    foreach (System.Action leave in new System.Action[] {
      () => ZInput.Press("Use"), () => Me.transform.position = new Vector3(0f, 0f, 9.1f), () => Me.Damage(new HitData()) })
    {
      // Each round restarts at the origin because the second action leaves the player 9.1 m away.
      Me.transform.position = Vector3.zero;
      _stone.Interact(Me, false, false);
      Frames();
      Assert.True(SagaUI.IsOpen);
      leave();
      Frames(1);
      Assert.False(SagaUI.IsOpen);
    }
  }

  [Fact]
  public void TheWindowOpensAndSwitchesTabInASecondWorldOfTheSameRun()
  {
    ChronicleApi.Write("battles", "A battle", "");
    ChronicleApi.Write("gods", "A god", "");
    _stone.Interact(Me, false, false);
    Frames();
    // Leaving and entering again builds a new front GUI; the first window went with the old one.
    string world = ZNet.instance.m_worldName;
    Host.Leave();
    Host.MainMenu();
    Player me = Host.StartWorld(world, "Ragnar");
    Host.Place(Runestone.PrefabName, new Vector3(0f, 0f, 2f)).GetComponent<RunestoneSaga>().Interact(me, false, false);
    Frames();
    Assert.Equal(new[] { "All", "Battles", "Fallen", "Explorers", "Gods", "Guilds", "Villages", "Skald" }, Texts().Skip(5).Take(8));
    Click("Battles");
    Frames();
    Assert.EndsWith("A battle", Texts()[13]);
    Assert.StartsWith("Heroes of the saga", Texts()[14]);
  }

  [Fact]
  public void ALanguageChangeShowsTheOpenWindowAgain()
  {
    _stone.Interact(Me, false, false);
    Frames();
    try
    {
      // The window is already open, so it must show the Polish title right after the setting
      // changes, without being reopened.
      Set(Plugin.Language, SagaLanguage.Polish);
      Assert.Equal("KRONIKI VALTEREN", Texts()[2]);
      // Auto follows the game's language.
      Localization.instance.SetLanguage("Polish");
      Set(Plugin.Language, SagaLanguage.Auto);
      Assert.Equal("KRONIKI VALTEREN", Texts()[2]);
    }
    finally
    {
      // Restores the global language and setting so later tests start from English and Auto.
      Localization.instance.SetLanguage("English");
      Plugin.Language.Value = SagaLanguage.Auto;
    }
  }

  [Fact]
  public void NewVersesAreAnnouncedForTheCategoriesTheClientShows()
  {
    string shown = Shown(() =>
    {
      ChronicleApi.Write("battles", "A battle", "");
      ChronicleApi.Write("gods", "A god", "");
      Frames();
    });
    Assert.Contains("[TopLeft] Saga: A battle", shown);
    Assert.Contains("[Chat] <color=#E8C77A>Saga: A battle</color>", shown);
    // The gods verse is written but must not be announced.
    Assert.DoesNotContain("A god", shown);

    Set(Plugin.ShowNewEntries, false);
    // With announcements turned off, even a battle verse produces no Saga line.
    Assert.DoesNotContain("Saga:", Shown(() => { ChronicleApi.Write("battles", "Quiet", ""); Frames(); }));
  }
}
