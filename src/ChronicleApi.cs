using System;

namespace Chronicles;

// The hook other mods use to write into a world's Chronicle.
public static class ChronicleApi
{
  // Categories, in the words a page and a log would use: skald (the free voice —
  // anything else passes here), fallen, battles, explorers, gods, guilds, villages.
  public static bool IsReady() => SagaServer.Ready;

  // Returns the entry's saga id, or 0 when nothing was written.
  public static long Write(string category, string textEn, string textPl)
  {
    // Empty English text writes nothing and returns 0.
    if (string.IsNullOrEmpty(textEn)) return 0;
    // An empty second text repeats the first. A null category becomes skald, and unknown ones land
    // in Skald.
    var e = SagaServer.Record("api", textEn, string.IsNullOrEmpty(textPl) ? textEn : textPl,
      (category ?? "skald").ToLowerInvariant());
    return e == null ? 0 : e.Id;
  }
}
