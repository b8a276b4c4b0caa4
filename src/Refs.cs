using System;
using System.Reflection;
using HarmonyLib;

namespace Chronicles;

// Talking to the mods this one reads from, by reflection and never by reference,
// so none of them has to be present.
//
// A deferred id such as "~guilds:ach_iron_tally" is resolved when it is read; if the
// mod that owns it is absent, the key itself is made readable instead. A "$loc_key"
// goes through the game's own localization.
internal static class Refs
{
  static MethodInfo _guildsT, _vvT, _godsT, _vvQuest, _vvTitle;
  static FieldInfo _vvCurrent;
  static bool _looked;

  public static string Text(string arg)
  {
    if (string.IsNullOrEmpty(arg)) return "";
    try
    {
      // Without the game's localization, the text is shown minus its "$".
      if (arg[0] == '$')
        return Localization.instance != null ? Localization.instance.Localize(arg) : arg.Substring(1);
      if (arg[0] != '~') return arg;
      Look();
      int colon = arg.IndexOf(':');
      // A "~" with no colon is returned unchanged.
      if (colon < 0) return arg;
      // For example, "~vvq:q1" splits into owner "vvq" and key "q1".
      string who = arg.Substring(1, colon - 1), key = arg.Substring(colon + 1);
      switch (who)
      {
        case "guilds": return Call(_guildsT, key);
        case "vv":     return Call(_vvT, key);
        case "gods":   return Call(_godsT, key);
        case "vvq":    return Quest(key);
      }
      // An unknown owner yields the bare key, not made readable.
      return key;
    }
    catch { return arg; }
  }

  static void Look()
  {
    // Lookups run once. A type absent at the first read stays null afterwards.
    if (_looked) return;
    _looked = true;
    _guildsT = LocT("Guilds.Loc");
    _vvT = LocT("VikingsVillage.Loc");
    _godsT = LocT("Gods.Loc");
    var content = AccessTools.TypeByName("VikingsVillage.Content");
    if (content != null)
    {
      _vvCurrent = AccessTools.Field(content, "Current");
      _vvQuest = AccessTools.Method(content, "Quest", new Type[] { typeof(string) });
    }
    var qt = AccessTools.TypeByName("VikingsVillage.QuestText");
    if (qt != null) _vvTitle = AccessTools.Method(qt, "Title");
  }

  static MethodInfo LocT(string type)
  {
    var t = AccessTools.TypeByName(type);
    return t == null ? null : AccessTools.Method(t, "T", new[] { typeof(string) });
  }

  static string Call(MethodInfo m, string key)
  {
    if (m == null) return Pretty(key);
    string s = m.Invoke(null, new object[] { key }) as string;
    // A translation that is empty or just echoes the key counts as missing.
    return !string.IsNullOrEmpty(s) && s != key ? s : Pretty(key);
  }

  // A village quest's title is read through the village's current content; failing
  // that, through the quest's own Title field.
  static string Quest(string id)
  {
    if (_vvCurrent == null || _vvQuest == null) return Pretty(id);
    var q = _vvCurrent.GetValue(null);
    var quest = q != null ? _vvQuest.Invoke(q, new object[] { id }) : null;
    if (quest == null) return Pretty(id);
    string title = null;
    try { if (_vvTitle != null) title = _vvTitle.Invoke(null, new object[] { quest }) as string; }
    catch { }
    if (string.IsNullOrEmpty(title))
    {
      var f = AccessTools.Field(quest.GetType(), "Title");
      title = f != null ? f.GetValue(quest) as string : null;
    }
    return !string.IsNullOrEmpty(title) ? title : Pretty(id);
  }

  static string Pretty(string key)
  {
    int u = key.IndexOf('_');
    // A prefix is dropped only when its underscore is within the first six characters.
    // "ach_iron_tally" becomes "Iron tally".
    string s = (u >= 0 && u < 6 ? key.Substring(u + 1) : key).Replace('_', ' ');
    return s.Length > 0 ? char.ToUpperInvariant(s[0]) + s.Substring(1) : s;
  }
}
