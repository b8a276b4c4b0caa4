/*
 * Caches one category's saga entries on the client, fetched from the server in pages, and handles
 * pushed new entries and plain text messages. Request sends the category, an id to page before and
 * a page size of 40. RPC_Page merges the reply only while that category is still the open one, and
 * RPC_New updates Latest, prepends fresh entries to a matching open feed and may announce them.
 * All state is static and shared; Reset clears it.
 */
using System;
using System.Collections.Generic;
using Jotunn.Managers;

namespace Chronicles;

/// <summary>Client-side page cache and RPC sink.</summary>
internal static class SagaClient
{
    public static readonly List<Entry> Loaded = new();
    /// <summary>
    /// -1 means no feed is open.
    /// </summary>
    public static int LoadedCat = -1;
    public static bool HasMore, Waiting;
    public static SagaStats Stats;
    public static Entry Latest;

    public static void Reset()
    {
        Loaded.Clear();
        LoadedCat = -1;
        HasMore = Waiting = false;
        Stats = null;
        Latest = null;
    }

    public static void Request(int cat, bool older)
    {
        long before = 0;
        // A first page sends before = 0; an older page asks for entries before the Id of the last
        // loaded entry.
        if (older && cat == LoadedCat && Loaded.Count > 0) before = Loaded[Loaded.Count - 1].Id;
        if (!older) { Loaded.Clear(); LoadedCat = cat; HasMore = false; }
        Waiting = true;

        ZPackage pkg = new();
        pkg.Write(cat);
        pkg.Write(before);
        // Page size requested from the server.
        pkg.Write(40);
        Rpc.ToServer(Rpc.Request, pkg);
    }

    public static void RPC_Page(long sender, ZPackage pkg)
    {
        try
        {
            int cat = pkg.ReadInt();
            long before = pkg.ReadLong();
            int count = pkg.ReadInt();
            List<Entry> page = new();
            for (int i = 0; i < count; i++) page.Add(Entry.Read(pkg));
            bool hasMore = pkg.ReadBool();
            if (pkg.ReadBool()) Stats = SagaStats.Read(pkg);

            // Replies for a category no longer open are dropped, though their stats were already
            // applied above.
            if (cat != LoadedCat) return;
            // A reply to a first-page request replaces the list instead of extending it.
            if (before == 0) Loaded.Clear();
            foreach (Entry e in page)
                if (!Loaded.Exists(x => x.Id == e.Id)) Loaded.Add(e);
            HasMore = hasMore;
            Waiting = false;

            // Latest is taken only from the first entry of a fresh category-0 page, and only when
            // that entry's Id is higher.
            if (before == 0 && page.Count > 0 && (Latest == null || page[0].Id > Latest.Id))
                if (cat == 0) Latest = page[0];

            SagaUI.OnData();
        }
        catch (Exception ex) { Plugin.Log.LogWarning("Bad saga page: " + ex.Message); }
    }

    public static void RPC_New(long sender, ZPackage pkg)
    {
        bool fresh;
        string line;
        try
        {
            fresh = pkg.ReadBool();
            Entry e = Entry.Read(pkg);
            if (Latest == null || e.Id >= Latest.Id) Latest = e;
            if (!fresh) return;

            // An already-open feed picks it up without a round trip.
            if (LoadedCat >= 0 && (LoadedCat == 0 || LoadedCat == (int)e.Category) &&
                !Loaded.Exists(x => x.Id == e.Id))
            {
                // A category-0 feed accepts entries of every category; new entries go to the front
                // of the list.
                Loaded.Insert(0, e);
                if (Stats != null) Stats.Verses++;
                SagaUI.OnData();
            }

            // Only the four categories listed in Announced are shown, and only when the setting is
            // on and the game is not headless.
            if (!Plugin.ShowNewEntries.Value || !Announced(e) || GUIManager.IsHeadless()) return;
            line = Loc.T("msg_new", SagaText.Verse(e, Loc.IsPolish));
            if (MessageHud.instance != null) MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft, line);
            try
            {
                if (Chat.instance != null) Chat.instance.AddString("<color=#E8C77A>" + line + "</color>");
            }
            catch { }
        }
        catch (Exception ex) { Plugin.Log.LogWarning("Bad saga verse: " + ex.Message); }
    }

    private static bool Announced(Entry e)
    {
        switch (e.Category)
        {
            case Cat.Battles:
            case Cat.Fallen:
            case Cat.Explorers:
            case Cat.Skald: return true;
            default: return false;
        }
    }

    public static void RPC_Msg(long sender, string text)
    {
        // Null text is treated as empty, and each line goes to the console (when present) and to
        // the log.
        foreach (string line in (text ?? "").Split('\n'))
        {
            if (Console.instance != null) Console.instance.Print(line);
            Plugin.Log.LogInfo(line);
        }
    }
}
