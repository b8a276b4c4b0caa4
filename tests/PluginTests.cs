/*
 * Checks what loading the plugin leaves in place: the settings bound from the file written before
 * loading, the saga console command, and the runestone piece on the Hammer with its recipe, model
 * and parts. It also checks that a placed runestone's lights change from frame to frame unless the
 * light setting is off.
 */
using System.IO;
using System.Linq;
using BepInEx;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace Chronicles.Tests;

public class PluginTests : WorldTest
{
  [Fact]
  public void LoadingBindsTheSettingsAndRegistersTheCommand()
  {
    Assert.Same(Loaded, Plugin.Instance);
    // "lots" in the settings file keeps the default.
    Assert.Equal(5000, Plugin.MaxEntries.Value);
    Assert.Equal(DeathMode.Notable, Plugin.Deaths.Value);
    Assert.Equal(SagaLanguage.Auto, Plugin.Language.Value);
    Assert.Equal("piece_workbench", Plugin.Station.Value);
    // Taken from the settings file the test wrote before loading.
    Assert.Equal("Stone:40,Coal,Wood:-1,Resin:3", Plugin.Recipe.Value);
    // The settings file on disk is rewritten with the kept default in place of the unreadable
    // value.
    Assert.Contains("MaxEntries = 5000", File.ReadAllText(Path.Combine(Paths.ConfigPath, Plugin.PluginGUID + ".cfg")));
    Assert.True(CommandManager.Instance.Run("saga", new[] { "last" }));
  }

  [Fact]
  public void TheHammerOffersTheRunestoneFromTheSettings()
  {
    CustomPiece piece = PieceManager.Instance.GetPiece(Runestone.PrefabName);
    Assert.Equal("Hammer", piece.PieceTable);
    Assert.Equal("Misc", piece.Piece.m_category);
    Assert.Equal("piece_workbench", piece.Piece.m_craftingStation);
    // "Coal" has no amount and "Wood:-1" none above 0: both are skipped.
    Assert.Equal(new[] { "Stone 40", "Resin 3" }, piece.Piece.m_resources.Select(r => r.m_resItem + " " + r.m_amount));
    Assert.Same(RuneModel.Icon, piece.Piece.m_icon);
    Assert.Equal(WearNTear.MaterialType.Stone, piece.PiecePrefab.GetComponent<WearNTear>().m_materialType);

    GameObject prefab = piece.PiecePrefab;
    MeshRenderer model = Assert.Single(prefab.GetComponentsInChildren<MeshRenderer>(true));
    Assert.Equal("ChroniclesRunestoneModel", model.gameObject.name);
    Assert.Equal(4, model.sharedMaterials.Length);
    Assert.Single(prefab.GetComponentsInChildren<BoxCollider>(true));
    Assert.Single(prefab.GetComponentsInChildren<Transform>(true), t => t.CompareTag("snappoint"));
    Assert.NotNull(prefab.GetComponent<RunestoneSaga>());
  }

  [Fact]
  public void APlacedRunestoneFlickersUnlessItsLightIsOff()
  {
    GameObject stone = Host.Place(Runestone.PrefabName, new Vector3(0f, 0f, 2f));
    Frames(2);
    Light[] lights = stone.GetComponentsInChildren<Light>();
    Assert.Equal(2, lights.Length);
    // Intensity is read on one frame and compared after one more frame; equal values would mean
    // the light does not flicker.
    float before = lights[0].intensity;
    Frames(1);
    Assert.NotEqual(before, lights[0].intensity);

    // With the setting off, a newly placed runestone has no Light at all.
    Set(Plugin.RunestoneLight, false);
    GameObject dark = Host.Place(Runestone.PrefabName, new Vector3(3f, 0f, 2f));
    Frames(2);
    Assert.Empty(dark.GetComponentsInChildren<Light>());
  }
}
