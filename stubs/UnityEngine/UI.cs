// Stand-in for Unity UI: the widgets keep what is set on them; layout is not computed and nothing is
// drawn. A Button's onClick can be invoked, as a click would.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Font : Object { }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void Invoke() { foreach (UnityAction a in _listeners.ToArray()) a(); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public bool supportRichText = true;
        public TextAnchor alignment;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Automatic = 3 }
        public Mode mode;
    }

    public class Selectable : MonoBehaviour
    {
        public Graphic targetGraphic;
        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public bool horizontal = true, vertical = true;
        public float scrollSensitivity = 1f;
        public float verticalNormalizedPosition;
    }

    public class RectMask2D : MonoBehaviour { }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public RectOffset padding = new RectOffset(0, 0, 0, 0);
        public float spacing;
        public bool childControlWidth, childControlHeight, childForceExpandWidth = true, childForceExpandHeight = true;
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode verticalFit;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing here, while Unity recalculates the layout of the root and its children at
        /// once, so sizes set by layout groups and fitters never change in this stub.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
