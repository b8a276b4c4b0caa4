/*
 * Builds the saga window's widgets in code on Unity UI. Every widget is made by New, which gives
 * it a RectTransform, puts it on the UI layer and parents it with its local values kept; Place
 * then pins its top-left corner. Scroll makes a masked view and returns its content rect. Row adds
 * rows there that a vertical layout sizes, and Clear removes them. Btn and clickable rows are
 * images carrying a Button that uses the image as its graphic.
 */
using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Chronicles
{
    /// <summary>
    /// The few widgets the saga window is built from, on plain Unity UI. Positions are in pixels,
    /// x to the right and y down from the parent's top-left corner.
    /// </summary>
    internal static class Ui
    {
        public static readonly Color Orange = new Color(1f, 0.718f, 0.369f);
        public static readonly Color Grey = new Color(0.659f, 0.624f, 0.541f);
        public static readonly Color Beige = new Color(0.847f, 0.8f, 0.69f);
        public static readonly Color PanelDark = new Color(0.05f, 0.03f, 0.02f, 0.55f);
        public static readonly Color RowBase = new Color(0.2f, 0.14f, 0.08f, 0.5f);

        public static void Place(GameObject go, float x, float y, float w, float h)
        {
            RectTransform rt = go.GetComponent<RectTransform>();
            // Anchors and pivot all sit at the top-left, so the position counts from the parent's
            // top-left corner.
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0f, 1f);
            // Unity's y points up, hence the minus: Place(go, 10, 40, 200, 30) gives
            // anchoredPosition (10, -40) and a 200 by 30 box.
            rt.anchoredPosition = new Vector2(x, -y);
            rt.sizeDelta = new Vector2(w, h);
        }

        public static Text Txt(Transform parent, string text, int size, Color colour, Font font, TextAnchor anchor)
        {
            // The text is not placed; the caller calls Place or lets a layout group size it.
            Text t = New("Text", parent, typeof(Text)).GetComponent<Text>();
            t.text = text;
            t.fontSize = size;
            t.color = colour;
            t.font = font;
            t.alignment = anchor;
            // Rich text is on, so colour and bold tags render instead of showing as text.
            t.supportRichText = true;
            return t;
        }

        public static Image Img(Transform parent, string name, float x, float y, float w, float h, Color colour)
        {
            GameObject go = New(name, parent, typeof(Image));
            Place(go, x, y, w, h);
            Image img = go.GetComponent<Image>();
            img.color = colour;
            return img;
        }

        public static Button Btn(Transform parent, string label, float x, float y, float w, float h, UnityAction onClick)
        {
            Image bg = Img(parent, "Button", x, y, w, h, new Color(0.3f, 0.2f, 0.1f, 0.85f));
            Button b = Clickable(bg, onClick);
            Text t = Txt(bg.transform, label, 16, Beige, GUIManager.Instance.AveriaSerifBold, TextAnchor.MiddleCenter);
            Place(t.gameObject, 0f, 0f, w, h);
            // The label lets clicks through to the image that holds the Button.
            t.raycastTarget = false;
            return b;
        }

        public static void SetBtnColor(Button b, Color colour)
        {
            // Takes the first Text under the button, inactive ones included, which is the label
            // Btn added.
            b.GetComponentInChildren<Text>(true).color = colour;
        }

        public static RectTransform Scroll(Transform parent, string name, float x, float y, float w, float h, out GameObject scroll)
        {
            // A clear image catches the mouse wheel; the mask clips the rows to the view.
            scroll = New(name, parent, typeof(Image), typeof(RectMask2D), typeof(ScrollRect));
            Place(scroll, x, y, w, h);
            scroll.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.001f);

            GameObject content = New("Content", scroll.transform, typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
            RectTransform rt = content.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0f, 1f);
            // Stretched across the top edge of the view with a zero size delta, so it is as wide
            // as the view and only its height changes.
            rt.anchorMax = rt.pivot = new Vector2(1f, 1f);
            rt.anchoredPosition = rt.sizeDelta = Vector2.zero;
            // Rows stack top down at the list's width, and the content grows with them.
            VerticalLayoutGroup stack = content.GetComponent<VerticalLayoutGroup>();
            stack.spacing = 4f;
            stack.childControlWidth = stack.childControlHeight = true;
            // Rows keep their preferred heights instead of filling the view.
            stack.childForceExpandHeight = false;
            // The content's height follows its rows, which sets the scroll range.
            content.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            ScrollRect sr = scroll.GetComponent<ScrollRect>();
            sr.content = rt;
            sr.horizontal = false;
            sr.scrollSensitivity = 30f;
            return rt;
        }

        public static Image Row(RectTransform content, string text, int size, UnityAction onClick, out Text row)
        {
            // The row's own layout pads its text and takes the text's height.
            GameObject go = New("Row", content, typeof(Image), typeof(VerticalLayoutGroup));
            VerticalLayoutGroup pad = go.GetComponent<VerticalLayoutGroup>();
            // Pads 12 pixels left and right, and 8 above and below the text.
            pad.padding = new RectOffset(12, 12, 8, 8);
            pad.childControlWidth = pad.childControlHeight = true;
            row = Txt(go.transform, text, size, Beige, GUIManager.Instance.AveriaSerif, TextAnchor.UpperLeft);
            // Long text wraps at the row width, so a row grows in height rather than width.
            row.horizontalOverflow = HorizontalWrapMode.Wrap;
            row.raycastTarget = false;
            Image bg = go.GetComponent<Image>();
            bg.color = RowBase;
            // Only rows given an action react to clicks; the image comes back so the caller can
            // recolour it.
            if (onClick != null) Clickable(bg, onClick);
            return bg;
        }

        public static void Clear(RectTransform content)
        {
            // Counts down while destroying; Destroy takes effect at the end of the frame, so the
            // children still count until then.
            for (int i = content.childCount - 1; i >= 0; i--) Object.Destroy(content.GetChild(i).gameObject);
        }

        private static Button Clickable(Image bg, UnityAction onClick)
        {
            Button b = bg.gameObject.AddComponent<Button>();
            b.targetGraphic = bg;
            b.onClick.AddListener(onClick);
            return b;
        }

        private static GameObject New(string name, Transform parent, params System.Type[] types)
        {
            // The RectTransform goes first, so the object is made as a UI element rather than with
            // a plain Transform.
            GameObject go = new GameObject(name, types.Prepend(typeof(RectTransform)).ToArray());
            // Layer 5 is Unity's UI layer.
            go.layer = 5;
            // false keeps the local position, scale and rotation rather than the world ones.
            go.transform.SetParent(parent, false);
            return go;
        }
    }
}
