using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Chronicles;
using UnityEngine;
using Xunit;

// The plug-in and the game keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Chronicles.Tests;

// Loads the plug-in once, as BepInEx and the game do, and starts a fresh world for each test.
public abstract class WorldTest : IDisposable
{
  protected static readonly Plugin Loaded;
  protected readonly Player Me;
  readonly List<Action> _restore = new();

  static WorldTest()
  {
    Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "chronicles-tests-" + Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(Paths.ConfigPath);
    // A recipe with entries the runestone must skip, and a value that can't be read.
    File.WriteAllText(Path.Combine(Paths.ConfigPath, "jalvazo.valheim.chronicles.cfg"),
      "[2 - Saga]\nMaxEntries = lots\n[4 - Runestone]\nRecipe = Stone:40,Coal,Wood:-1,Resin:3\n");
    // The sister mods are loaded before the plug-in looks for them.
    System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Gods.GodsServer).TypeHandle);
    Loaded = (Plugin)Chainloader.LoadPlugin(typeof(Plugin));
    Host.MainMenu();
  }

  protected WorldTest(string world = null)
  {
    Me = Host.StartWorld(world ?? "W" + Guid.NewGuid().ToString("N"), "Ragnar");
  }

  // Changes a setting for this test only.
  protected void Set<T>(ConfigEntry<T> entry, T value)
  {
    T old = entry.Value;
    _restore.Add(() => entry.Value = old);
    entry.Value = value;
  }

  protected static void Frames(int n = 5)
  {
    for (int i = 0; i < n; i++) Time.Step();
  }

  // The newest page of the saga as the client gets it.
  protected static List<Entry> Saga(int cat = 0)
  {
    SagaClient.Request(cat, false);
    Frames();
    return SagaClient.Loaded;
  }

  // What the game shows while the action runs.
  protected static string Shown(Action action)
  {
    TextWriter was = System.Console.Out;
    StringWriter w = new();
    System.Console.SetOut(w);
    try { action(); }
    finally { System.Console.SetOut(was); }
    return w.ToString();
  }

  public void Dispose()
  {
    if (ZNet.instance != null) Host.Leave();
    for (int i = _restore.Count - 1; i >= 0; i--) _restore[i]();
  }
}
