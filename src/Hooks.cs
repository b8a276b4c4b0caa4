using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Chronicles;

// Everything the module learns from the world itself, kept to what fires once or
// occasionally: a death, a first boss kill, a new biome, the first spawn.
internal static class Hooks
{
  /// <summary>
  /// These are private game fields found by name. Any of them may be null, and every use checks for
  /// that before reading.
  /// </summary>
  static readonly FieldInfo LastHit = AccessTools.Field(typeof(Character), "m_lastHit");
  static readonly FieldInfo NView = AccessTools.Field(typeof(Character), "m_nview");
  static readonly FieldInfo KnownBiome = AccessTools.Field(typeof(Player), "m_knownBiome");

  // The local player just spawned; the server is told so.
  [HarmonyPatch(typeof(Player), "OnSpawned")]
  [HarmonyPostfix]
  static void Spawned(Player __instance, bool spawnValkyrie)
  {
    // The postfix runs for every Player that spawns. Only the local one speaks, so each client
    // sends one hello.
    if (__instance != Player.m_localPlayer) return;
    // The spawnValkyrie flag goes to the server as is, and the server decides what it means.
    try { Rpc.ToServer(Rpc.Hello, spawnValkyrie); }
    catch (Exception e) { Plugin.Log.LogWarning("Saga hello: " + e.Message); }
  }

  // The owner of a boss tells the world about it once, when it actually dies.
  [HarmonyPatch(typeof(Character), "OnDeath")]
  [HarmonyPrefix]
  static void CharacterDeath(Character __instance)
  {
    try
    {
      // Only untamed, non-player bosses make a line.
      if (__instance == null || !__instance.m_boss || __instance.IsPlayer() || __instance.IsTamed()) return;
      var nv = NView != null ? NView.GetValue(__instance) as ZNetView : null;
      // Only the owning client reports, so one death gives one message and not one from each
      // client that sees it.
      if (nv == null || !nv.IsValid() || !nv.IsOwner()) return;
      // Payload order is prefab, display name, position, level. The CH_Boss reader depends on this
      // order.
      var p = new ZPackage();
      p.Write(Utils.GetPrefabName(__instance.gameObject));
      p.Write(__instance.m_name ?? "");
      p.Write(__instance.transform.position);
      p.Write(__instance.GetLevel());
      Rpc.ToServer(Rpc.Boss, p);
    }
    catch (Exception e) { Plugin.Log.LogWarning("Saga boss death: " + e.Message); }
  }

  // A player's own death needs the killer named, and the killer only exists until the
  // game has let go of the body.
  [HarmonyPatch(typeof(Player), "OnDeath")]
  [HarmonyPrefix]
  static void PlayerDeath(Player __instance)
  {
    if (__instance != Player.m_localPlayer) return;
    try
    {
      var hit = LastHit != null ? LastHit.GetValue(__instance) as HitData : null;
      // With no last hit the cause stays 0.
      int how = hit != null ? (int)hit.m_hitType : 0;  // 0 Unknown
      string enemy = "", boss = "", player = "";
      var attacker = hit != null ? hit.GetAttacker() : null;
      // Another player is named by player name. A creature is named by prefab, and its display
      // name goes in the boss slot.
      if (attacker != null && attacker != __instance)
      {
        var who = attacker as Player;
        if (who != null) player = who.GetPlayerName();
        else { enemy = Utils.GetPrefabName(attacker.gameObject); boss = attacker.m_name ?? ""; }
      }
      else if (attacker == __instance && how < 3) how = 14; // Self

      // Field order is cause, enemy, boss, player, biome. The CH_Death reader depends on it.
      var p = new ZPackage();
      p.Write(how);
      p.Write(enemy);
      p.Write(boss);
      p.Write(player);
      p.Write((int)__instance.GetCurrentBiome());
      Rpc.ToServer(Rpc.Death, p);
    }
    catch (Exception e) { Plugin.Log.LogWarning("Saga death: " + e.Message); }
  }

  // A new biome: the Explorers note, taken from the game's own muster of
  // new biome discoveries.
  [HarmonyPatch(typeof(Player), "AddKnownBiome")]
  [HarmonyPrefix]
  static void BiomeBefore(Player __instance, BiomeSector biome, out bool __state)
  {
    // False means the postfix sends nothing. It stays false if the check below throws.
    __state = false;
    try
    {
      if (__instance != Player.m_localPlayer || biome == null || KnownBiome == null) return;
      var known = KnownBiome.GetValue(__instance) as HashSet<string>;
      // The check must run before the game adds the biome, because afterwards it is always known.
      __state = known != null && !known.Contains(biome.GetName(false));
    }
    catch { }
  }
  [HarmonyPatch(typeof(Player), "AddKnownBiome")]
  [HarmonyPostfix]
  static void BiomeAfter(BiomeSector biome, bool __state)
  {
    if (!__state || biome == null) return;
    try
    {
      int b = (int)biome.Biome;
      // A biome value of 0 is never reported.
      if (b != 0) Rpc.ToServer(Rpc.Biome, b);
    }
    catch { }
  }

  // A raid begins. The server owns the world event and its target, so this is the
  // one authoritative line for the Chronicle.
  [HarmonyPatch(typeof(RandEventSystem), "SetRandomEvent")]
  [HarmonyPostfix]
  static void RaidStarted(RandomEvent ev, Vector3 pos)
  {
    // Only the server records raids. Clients running the same patch stop here.
    if (ev == null || ZNet.instance == null || !ZNet.instance.IsServer()) return;
    try { SagaServer.OnRaid(ev, pos); }
    catch (Exception e) { Plugin.Log.LogWarning("Saga raid: " + e.Message); }
  }
}

// The other mods this one speaks with, and what it makes of them. Each hook is
// optional by construction: if the named type is absent nothing is patched, so
// Chronicles runs alone, with any subset of them, or with none.
internal static class Integrations
{
  public static bool Gods, Guilds, Villages;
  static FieldInfo _gName, _gTag;

  public static void Apply(Harmony h)
  {
    // Each flag records whether that mod's hook took. Gods and villages use prefixes, and the
    // guild log is a postfix.
    Gods =     Patch(h, "Gods.GodsServer",          "AnnounceAll",   "GodsAnnounce",    false);
    Villages = Patch(h, "VikingsVillage.VillageServer", "AnnounceAll", "VillageAnnounce", false);
    Guilds =   Patch(h, "Guilds.Guild",             "AddLog",        "GuildLog",       true);
    // Disbanding is hooked only when the guild log was hooked.
    if (Guilds) Patch(h, "Guilds.GuildServer",      "DisbandGuild",  "GuildDisband",   false);
    Plugin.Log.LogInfo("Saga sources: Gods " + (Gods ? "yes" : "no") + ", Guilds "
      + (Guilds ? "yes" : "no") + ", Vikings Village " + (Villages ? "yes" : "no") + ".");
  }

  static bool Patch(Harmony h, string type, string method, string patch, bool postfix)
  {
    try
    {
      var t = AccessTools.TypeByName(type);
      // An absent mod is skipped quietly. A present mod missing the method gets a warning.
      if (t == null) return false;
      var m = AccessTools.Method(t, method);
      if (m == null)
      {
        Plugin.Log.LogWarning("Saga: " + type + "." + method + " not found — that mod's events are not written.");
        return false;
      }
      // The patch name must match one of the private static methods below.
      var handler = new HarmonyMethod(typeof(Integrations).GetMethod(patch,
        BindingFlags.Static | BindingFlags.NonPublic));
      if (postfix) h.Patch(m, postfix: handler);
      else h.Patch(m, prefix: handler);
      return true;
    }
    catch (Exception e)
    {
      Plugin.Log.LogWarning("Saga: could not hook " + type + "." + method + ": " + e.Message);
      return false;
    }
  }

  // ---- reading the other mods ------------------------------------------------

  static bool Server => ZNet.instance != null && ZNet.instance.IsServer();

  static string S(object[] args, int i)
  {
    // A missing or null argument gives "". Numbers are formatted invariantly.
    if (args == null || i >= args.Length || args[i] == null) return "";
    return Convert.ToString(args[i], System.Globalization.CultureInfo.InvariantCulture);
  }

  // Gods passes message keys with their own prefix on; strip it so the god's page
  // can find them by id.
  static string After(string s, string prefix) =>
    s.StartsWith(prefix) ? s.Substring(prefix.Length) : s;

  static void GodsAnnounce(string key, object[] args)
  {
    // Runs only on the server and only while the matching config switch is on. Unknown keys fall
    // through and write nothing.
    if (!Server || !Plugin.RecordGods.Value) return;
    try
    {
      switch (key)
      {
        case "announce_chosen":
          SagaServer.Record("god_chosen", S(args, 0), After(S(args, 1), "@godg_"));
          break;
        case "announce_legend":
          SagaServer.Record("god_legend", S(args, 0), After(S(args, 1), "@godg_"));
          break;
        case "blot_end":
          SagaServer.Record("blot_end", After(S(args, 0), "@godg_"), S(args, 1));
          break;
        case "blot_failed":
          SagaServer.Record("blot_failed", After(S(args, 0), "@godg_"), S(args, 1), S(args, 2));
          break;
      }
    }
    catch (Exception e) { Plugin.Log.LogWarning("Saga (Gods " + key + "): " + e.Message); }
  }

  static void VillageAnnounce(string key, object[] args)
  {
    if (!Server || !Plugin.RecordVillages.Value) return;
    try
    {
      switch (key)
      {
        case "announce_saga":
          // The village's own quest id, in deferred form (~vvq:id), resolved
          // when the line is read.
          SagaServer.Record("vv_saga", S(args, 0), "~vvq:" + After(S(args, 1), "#q:"));
          break;
        case "announce_all_tales":
          SagaServer.Record("vv_tales", S(args, 0));
          break;
        case "announce_tier":
          SagaServer.Record("vv_tier", S(args, 0), "~vv:" + After(S(args, 1), "@"));
          break;
      }
    }
    catch (Exception e) { Plugin.Log.LogWarning("Saga (Vikings Village " + key + "): " + e.Message); }
  }

  static void GuildInfo(object g, out string tag, out string name)
  {
    tag = name = "";
    if (g == null) return;
    // The fields are looked up once from the first guild object and reused for every later one.
    if (_gName == null) _gName = AccessTools.Field(g.GetType(), "Name");
    if (_gTag == null) _gTag = AccessTools.Field(g.GetType(), "Tag");
    if (_gName != null) name = _gName.GetValue(g) as string ?? "";
    if (_gTag != null) tag = _gTag.GetValue(g) as string ?? "";
  }

  static void GuildLog(object __instance, object[] __args)
  {
    // Arguments 0, 1, 4 and 5 are read, so fewer than six means no line.
    if (!Server || !Plugin.RecordGuilds.Value || __args == null || __args.Length < 6) return;
    try
    {
      int kind = Convert.ToInt32(__args[0]);
      string tag, name;
      GuildInfo(__instance, out tag, out name);
      string member = S(__args, 1), key = S(__args, 5);
      long sid = Convert.ToInt64(__args[4]);
      switch (kind)
      {
        // An empty guild name falls back to the log key.
        case 0:  SagaServer.Record("guild_found", member, tag, name.Length > 0 ? name : key); break;
        case 18: SagaServer.Record("guild_level", tag, name, sid.ToString()); break;
        case 20:
          // Achievements are written only when argument 4 is 3 or more. The key is stored deferred
          // and resolved by Refs when read.
          if (sid >= 3) SagaServer.Record("guild_ach", tag, name, "~guilds:ach_" + key);
          break;
        case 22:
          // Whether a banner line is written is left to the server.
          if (SagaServer.BannerAllowed(tag))
            SagaServer.Record("guild_banner", member, tag, name);
          break;
        // Joined (19) and Left (21) go by: a chronicle names the weightier things.
      }
    }
    catch (Exception e) { Plugin.Log.LogWarning("Saga (Guilds log): " + e.Message); }
  }

  static void GuildDisband(object[] __args)
  {
    if (!Server || !Plugin.RecordGuilds.Value || __args == null || __args.Length < 1) return;
    try
    {
      string tag, name;
      GuildInfo(__args[0], out tag, out name);
      SagaServer.Record("guild_disband", tag, name);
    }
    catch (Exception e) { Plugin.Log.LogWarning("Saga (Guilds disband): " + e.Message); }
  }
}
