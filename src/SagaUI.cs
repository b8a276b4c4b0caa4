/*
 * Shows the saga window beside a runestone: Open builds the panel once on first use, remembers the
 * stone, blocks game input and switches to the last chosen tab. SwitchTab asks SagaClient for the
 * first page of that kind, and Refresh redraws from SagaClient's loaded entries and stats; OnData
 * repeats that redraw when new data arrives while the window is open. All state is static, so
 * there is a single window, and the labels translated in Build keep their language until Rebuild
 * runs.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Chronicles
{
    /// <summary>
    /// The saga window, built once. The left column is the list of one kind
    /// of entry, newest first, each with its day; the right column shows the
    /// world's heroes and who tops each board.
    /// </summary>
    internal static class SagaUI
    {
        /// <summary>
        /// Window size in pixels; the list column starts at x 30 and the hero column at x 745, both
        /// 530 tall from y 150, leaving room for the hint row below.
        /// </summary>
        private const float W = 1100f;
        private const float H = 760f;
        private const float ListX = 30f, ListY = 150f, ListW = 700f, ListH = 530f;
        private const float SideX = 745f, SideW = 325f;

        /// <summary>
        /// Set only by Open and cleared by Close; Close uses it to decide whether input was
        /// blocked.
        /// </summary>
        public static bool IsOpen;
        /// <summary>
        /// The frames in which the window last opened and closed.
        /// </summary>
        public static int OpenedFrame = -1, ClosedFrame = -1;
        /// <summary>
        /// The last chosen tab, kept across closings so Open returns to the same kind.
        /// </summary>
        private static int _cat;
        /// <summary>
        /// The stone the window was opened at, read by TooFar and cleared on Close.
        /// </summary>
        private static RunestoneSaga _stone;
        private static GameObject _root, _scroll, _sideScroll;
        private static RectTransform _content, _sideContent;
        private static Text _title, _subtitle, _side;
        /// <summary>
        /// Pairs each category index with its tab button so SwitchTab can recolour them.
        /// </summary>
        private static readonly List<KeyValuePair<int, Button>> _tabs = new List<KeyValuePair<int, Button>>();

        // ---------------------------------------------------------------
        // Open and close
        // ---------------------------------------------------------------

        public static void Open(RunestoneSaga stone)
        {
            // Without the front GUI canvas there is nowhere to build, so the call does nothing.
            if (GUIManager.CustomGUIFront == null)
            {
                return;
            }
            try
            {
                if (_root == null)
                {
                    Build();
                }
            }
            catch (System.Exception ex)
            {
                // a UI failure must never reach the world
                Plugin.Log.LogError("Could not build the saga window: " + ex);
                // A half-built root is destroyed and cleared so the next Open attempts a full
                // build again.
                if (_root != null)
                {
                    Object.Destroy(_root);
                }
                _root = null;
                return;
            }
            if (InventoryGui.IsVisible())
            {
                InventoryGui.instance.Hide();
            }
            _stone = stone;
            _root.SetActive(true);
            IsOpen = true;
            OpenedFrame = Time.frameCount;
            // Blocks game input while open; Close releases it only when IsOpen is set, keeping the
            // two calls paired.
            GUIManager.BlockInput(true);
            // Reselects the remembered tab, which requests fresh data and redraws.
            SwitchTab(_cat);
        }

        public static void Close()
        {
            if (_root != null)
            {
                _root.SetActive(false);
            }
            if (IsOpen)
            {
                GUIManager.BlockInput(false);
            }
            IsOpen = false;
            // Recorded even when the window was already closed.
            ClosedFrame = Time.frameCount;
            _stone = null;
        }

        /// <summary>
        /// The stone is read where it stands: a step away (or gone) and the
        /// window shuts.
        /// </summary>
        public static bool TooFar()
        {
            Player p = Player.m_localPlayer;
            // More than 7 units from the stone, or no local player, or no stored stone, all count
            // as too far.
            return p == null || _stone == null ||
                Vector3.Distance(p.transform.position, _stone.transform.position) > 7f;
        }

        /// <summary>
        /// The window rebuilt — e.g. after the language changed. Destroys what
        /// was built here; an open window is opened again at the same stone.
        /// </summary>
        public static void Rebuild()
        {
            bool was = IsOpen;
            // Captured before Close, which clears _stone.
            RunestoneSaga stone = _stone;
            if (was)
            {
                Close();
            }
            if (_root != null)
            {
                // Destroying the root also destroys every child made in Build, including the tab
                // buttons, which Build clears from _tabs on its next run.
                Object.Destroy(_root);
            }
            _root = null;
            if (was && stone != null)
            {
                Open(stone);
            }
        }

        /// <summary>A fresh copy of the data arrived — bring the open page up to date.</summary>
        public static void OnData()
        {
            if (IsOpen)
            {
                Refresh();
            }
        }

        // ---------------------------------------------------------------
        // Build — once
        // ---------------------------------------------------------------

        private static void Build()
        {
            // The tab buttons died with the old root (rebuilt, or gone with the scene); without
            // clearing, Build would add a second set beside stale entries.
            _tabs.Clear();
            // A centred wood panel under the front canvas, sized W by H.
            _root = GUIManager.Instance.CreateWoodpanel(GUIManager.CustomGUIFront.transform,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, W, H, true);
            _root.name = "Chronicles_Saga";
            Transform t = _root.transform;

            BuildDiscordLink(t);

            // The title, tab labels and hint are translated here at build time, so they keep that
            // language until Rebuild.
            _title = Ui.Txt(t, Loc.T("title").ToUpperInvariant(), 34, Ui.Orange,
                GUIManager.Instance.NorseBold, TextAnchor.MiddleCenter);
            Ui.Place(_title.gameObject, 200f, 12f, ListW, 48f);
            _title.raycastTarget = false;

            _subtitle = Ui.Txt(t, "", 14, Ui.Grey, GUIManager.Instance.AveriaSerif, TextAnchor.MiddleCenter);
            Ui.Place(_subtitle.gameObject, 200f, 58f, ListW, 24f);
            _subtitle.raycastTarget = false;

            Ui.Btn(t, "X", 1034f, 24f, 40f, 40f, new UnityAction(Close));

            // one tab per kind of entry, equal widths from X = 30 to 1070
            int n = System.Enum.GetValues(typeof(Cat)).Length;
            // Tabs share the width between the 30-unit margins: with eight kinds, w is (1100 - 60)
            // / 8 = 130, and each button is 124 wide, leaving a 6-unit gap.
            float w = (W - 2f * ListX) / n;
            for (int i = 0; i < n; i++)
            {
                // A per-iteration copy, so each click lambda captures its own index instead of the
                // loop variable's final value.
                int cat = i;
                Button b = Ui.Btn(t, Loc.T("cat_" + i), ListX + i * w, 96f, w - 6f, 40f,
                    new UnityAction(() => SwitchTab(cat)));
                _tabs.Add(new KeyValuePair<int, Button>(cat, b));
            }

            _content = Ui.Scroll(t, "Saga_List", ListX, ListY, ListW, ListH, out _scroll);

            Image side = Ui.Img(t, "Heroes", SideX, ListY, SideW, ListH, Ui.PanelDark);
            // The hero scroll sits inside the dark panel at its origin and fills it.
            _sideContent = Ui.Scroll(side.transform, "Saga_Heroes", 0f, 0f, SideW, ListH, out _sideScroll);
            _side = Ui.Txt(_sideContent, "", 15, Ui.Beige, GUIManager.Instance.AveriaSerif, TextAnchor.UpperLeft);
            // Overflow lets the hero text grow past its rect so the scroll content can size to it.
            _side.verticalOverflow = VerticalWrapMode.Overflow;
            _side.raycastTarget = false;

            Text hint = Ui.Txt(t, Loc.T("hint"), 13, Ui.Grey, GUIManager.Instance.AveriaSerif, TextAnchor.MiddleCenter);
            Ui.Place(hint.gameObject, ListX, 708f, W - 2f * ListX, 22f);
            hint.raycastTarget = false;

            // Built hidden; Open activates it.
            _root.SetActive(false);
        }

        // ---------------------------------------------------------------
        // A link in the saga's top-left corner — Valteren's Discord,
        // opened in the browser.
        // ---------------------------------------------------------------

        private static void BuildDiscordLink(Transform t)
        {
            GameObject go = new GameObject("DiscordLink",
                typeof(RectTransform), typeof(Image), typeof(Button));
            // Layer 5 is Unity's built-in UI layer.
            go.layer = 5;
            go.transform.SetParent(t, false);
            Ui.Place(go, 28f, 26f, 150f, 34f);
            Image bg = go.GetComponent<Image>();
            bg.color = new Color(0f, 0f, 0f, 0.001f); // transparent but clickable
            Button b = go.GetComponent<Button>();
            b.targetGraphic = bg;
            // No navigation, so keyboard or gamepad selection does not land on the link.
            b.navigation = new Navigation { mode = Navigation.Mode.None };
            b.onClick.AddListener(delegate
            {
                Application.OpenURL(Plugin.DiscordUrl);
            });
            // the icon
            Image icon = Ui.Img(go.transform, "Icon", 0f, 2f, 30f, 30f, Color.white);
            // The children ignore raycasts so a click anywhere on the link reaches the button's
            // image.
            icon.raycastTarget = false;
            icon.preserveAspect = true;
            icon.sprite = RuneModel.LoadSprite("discord_icon.png");
            Text a = Ui.Txt(go.transform, "<b>Valteren</b>", 17, new Color(0.62f, 0.67f, 1.0f, 1f),
                GUIManager.Instance.AveriaSerifBold, TextAnchor.MiddleLeft);
            Ui.Place(a.gameObject, 36f, 0f, 112f, 34f);
            a.raycastTarget = false;
            Text c = Ui.Txt(go.transform, "Discord", 11, Ui.Grey, GUIManager.Instance.AveriaSerif, TextAnchor.UpperLeft);
            Ui.Place(c.gameObject, 37f, 25f, 100f, 14f);
            c.raycastTarget = false;
        }

        private static void SwitchTab(int cat)
        {
            _cat = cat;
            foreach (KeyValuePair<int, Button> kv in _tabs)
            {
                // The active tab is orange and all others beige.
                Ui.SetBtnColor(kv.Value, kv.Key == cat ? Ui.Orange : Ui.Beige);
            }
            // Asks for the first page of this kind (false, not a continuation); the Refresh below
            // shows whatever is loaded now, and OnData redraws when the answer arrives.
            SagaClient.Request(cat, false);
            Refresh();
            ScrollTop(_scroll);
        }

        private static void ScrollTop(GameObject scroll)
        {
            if (scroll == null)
            {
                return;
            }
            // The ScrollRect may sit on the object or on a child, inactive ones included; a
            // position of 1 is the top.
            ScrollRect r = scroll.GetComponent<ScrollRect>() ?? scroll.GetComponentInChildren<ScrollRect>(true);
            if (r != null)
            {
                r.verticalNormalizedPosition = 1f;
            }
        }

        // ---------------------------------------------------------------
        // Refresh — the loaded data, told in this world's language
        // ---------------------------------------------------------------

        private static void Refresh()
        {
            if (_root == null)
            {
                return;
            }
            // read HERE: the window is built once and kept, so its language
            // must never freeze where it was built
            bool pl = Loc.IsPolish;
            SagaStats st = SagaClient.Stats;
            // Without stats the subtitle keeps its previous text; with zero verses only the day is
            // shown.
            if (st != null)
            {
                _subtitle.text = st.Verses > 0
                    ? Loc.T("subtitle", st.Day, st.Verses,
                        new System.DateTime(st.Since, System.DateTimeKind.Utc).ToLocalTime()
                            .ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))
                    : Loc.T("subtitle_empty", st.Day);
            }

            Ui.Clear(_content);
            // An empty list shows one dim row: loading while a request is pending, otherwise
            // empty.
            if (SagaClient.Loaded.Count == 0)
            {
                Text q;
                Image m = Ui.Row(_content, "<color=#A89F8A>" + Loc.T(SagaClient.Waiting ? "loading" : "empty") + "</color>", 16, null, out q);
                m.color = new Color(0f, 0f, 0f, 0.15f);
            }
            for (int i = 0; i < SagaClient.Loaded.Count; i++)
            {
                Entry e = SagaClient.Loaded[i];
                string line;
                // A throwing entry becomes a fallback row with its id, kind and error message, so
                // one bad entry does not stop the rest of the list.
                try
                {
                    line = "<size=13>" + SagaText.Header(e, pl) + "</size>\n" + SagaText.Verse(e, pl);
                }
                catch (System.Exception ex)
                {
                    line = "#" + e.Id + " " + e.Kind + " (" + ex.Message + ")";
                }
                Text row;
                Image bg = Ui.Row(_content, line, 16, null, out row);
                // Even rows use the base colour and odd rows a darker brown, alternating down the
                // list.
                bg.color = i % 2 == 0 ? Ui.RowBase : new Color(0.26f, 0.18f, 0.1f, 0.5f);
            }
            // While more pages exist, a last row requests the next older page of the current tab
            // (true, a continuation).
            if (SagaClient.HasMore)
            {
                Text more;
                Image mb = Ui.Row(_content, "<color=#FFD27A>" + Loc.T("older") + "</color>", 16,
                    new UnityAction(delegate { SagaClient.Request(_cat, true); }), out more);
                more.alignment = TextAnchor.MiddleCenter;
                mb.color = new Color(0.45f, 0.3f, 0.12f, 0.7f);
            }
            // Rebuilt immediately so the scroll content has its final height this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_content);
            RefreshSide(st, pl);
        }

        private static void RefreshSide(SagaStats st, bool pl)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<size=20><color=#FFB75E>").Append(Loc.T("heroes_title")).Append("</color></size>\n");
            // Null stats show only a loading line under the heading.
            if (st == null)
            {
                sb.Append("<color=#A89F8A>").Append(Loc.T("loading")).Append("</color>");
            }
            else
            {
                sb.Append("<color=#A89F8A>").Append(Loc.T("h_stats", st.Heroes, st.BossKills)).Append("</color>\n\n");
                Board(sb, Loc.T("h_bosses"), st.TopBosses, "#E86A4A");
                Board(sb, Loc.T("h_firsts"), st.TopFirsts, "#7FC7E8");
                Board(sb, Loc.T("h_deaths"), st.TopDeaths, "#A9A2C8");
                sb.Append("<color=#C8B88A><b>").Append(Loc.T("h_bosslist")).Append("</b></color>\n");
                // With zero bosses the none line is shown; otherwise each boss name is resolved
                // through Refs.Text and shown with its count.
                if (st.Bosses.Count == 0)
                {
                    sb.Append("<color=#7A7468>").Append(Loc.T("h_none")).Append("</color>\n");
                }
                foreach (KeyValuePair<string, int> b in st.Bosses)
                {
                    sb.Append(Refs.Text(b.Key)).Append(" <color=#A89F8A>×").Append(b.Value).Append("</color>\n");
                }
            }
            _side.text = sb.ToString();
            LayoutRebuilder.ForceRebuildLayoutImmediate(_sideContent);
        }

        private static void Board(StringBuilder sb, string title, List<KeyValuePair<string, int>> list, string color)
        {
            sb.Append("<color=").Append(color).Append("><b>").Append(title).Append("</b></color>\n");
            // An empty board shows the none line; entries are numbered from 1 in list order, and a
            // blank line separates each board from the next section.
            if (list.Count == 0)
            {
                sb.Append("<color=#7A7468>").Append(Loc.T("h_none")).Append("</color>\n");
            }
            for (int i = 0; i < list.Count; i++)
            {
                sb.Append(i + 1).Append(". ").Append(list[i].Key).Append(" <color=#A89F8A>— ").Append(list[i].Value).Append("</color>\n");
            }
            sb.Append('\n');
        }
    }
}
