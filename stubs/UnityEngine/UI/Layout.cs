// Stand-in for UnityEngine.UI layout components: their properties are kept, no layout is computed.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine {
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

    [Serializable]
    public partial class RectOffset {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
    }
}

namespace UnityEngine.UI {
    [RequireComponent(typeof(RectTransform))]
    public partial class LayoutElement : UIBehaviour {
        public virtual bool ignoreLayout { get; set; }
        public virtual float minWidth { get; set; } = -1f;
        public virtual float minHeight { get; set; } = -1f;
        public virtual float preferredWidth { get; set; } = -1f;
        public virtual float preferredHeight { get; set; } = -1f;
        public virtual float flexibleWidth { get; set; } = -1f;
        public virtual float flexibleHeight { get; set; } = -1f;
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract partial class LayoutGroup : UIBehaviour {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
        public TextAnchor childAlignment { get; set; }
    }

    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childScaleWidth { get; set; }
        public bool childScaleHeight { get; set; }
    }

    public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public partial class GridLayoutGroup : LayoutGroup {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class ContentSizeFitter : UIBehaviour {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class AspectRatioFitter : UIBehaviour {
        public float aspectRatio { get; set; } = 1f;
    }

    [RequireComponent(typeof(Canvas))]
    public partial class CanvasScaler : UIBehaviour {
        private float m_ScaleFactor = 1f;
        private Canvas m_Canvas;
        public float scaleFactor {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = Mathf.Max(0.01f, value); }
        }
        protected virtual void OnEnable() { m_Canvas = GetComponent<Canvas>(); Handle(); }
        protected virtual void Update() { Handle(); }
        protected virtual void OnDisable() { if (m_Canvas != null) m_Canvas.scaleFactor = 1f; }
        // Gives the Canvas on the same object the scale factor, as Unity's constant-pixel-size mode does.
        protected virtual void Handle() { if (m_Canvas != null) m_Canvas.scaleFactor = m_ScaleFactor; }
        /// <summary>
        /// Only stored in this stub: Handle never reads it, while Unity's scale-with-screen-size
        /// mode scales the canvas against this resolution.
        /// </summary>
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
    }

    public static partial class LayoutRebuilder {
        /// <summary>
        /// An empty body in this stub, so nothing is rebuilt, unlike Unity, where this call
        /// recomputes the layout of the given root and of its children at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
