// Stand-in for TextMeshPro's text components: TMP_Text, TextMeshProUGUI, their text info (parsed from the rich text, no layout) and TMP_TextUtilities.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro {
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1 }

    [Flags]
    public enum TMP_VertexDataUpdateFlags { None = 0, All = 255 }

    public partial class TMP_FontAsset : ScriptableObject { }

    public partial struct TMP_CharacterInfo {
        public char character;
        public int index;
        public bool isVisible;
        public int vertexIndex;
        public int materialReferenceIndex;
        public Vector3 bottomLeft, topLeft, topRight, bottomRight;
    }

    public partial struct TMP_LinkInfo {
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string m_LinkId;
        public string GetLinkID() { return m_LinkId ?? ""; }
    }

    public partial struct TMP_MeshInfo {
        public Color32[] colors32;
    }

    public partial class TMP_TextInfo {
        public int characterCount;
        public int linkCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract partial class TMP_Text : MaskableGraphic {
        [SerializeField] protected string m_text = "";
        private TMP_TextInfo m_textInfo;
        private string m_parsedFor;

        public virtual string text {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }
        public void SetText(string sourceText) { text = sourceText; }
        public void SetText(string sourceText, bool syncTextInputBox) { text = sourceText; }

        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public TMP_FontAsset font { get; set; }

        // The text as shown: rich-text tags removed.
        private string ShownText() { return Regex.Replace(m_text, "<[^<>]*>", ""); }

        // An estimate without layout: half the font size per character of the longest line.
        public float preferredWidth {
            get {
                int longest = 0;
                foreach (string line in ShownText().Split('\n')) longest = Math.Max(longest, line.Length);
                return longest * fontSize * 0.5f;
            }
        }

        // Characters, links and vertex colours, rebuilt when the text changes (positions stay zero: no layout).
        public TMP_TextInfo textInfo {
            // The info is rebuilt on read whenever the text has changed; TextMeshPro's textInfo
            // only refreshes on the next mesh update or ForceMeshUpdate.
            get { if (m_textInfo == null || m_parsedFor != m_text) ForceMeshUpdate(); return m_textInfo; }
        }

        public void ForceMeshUpdate() {
            m_parsedFor = m_text;
            var info = new TMP_TextInfo();
            var chars = new List<TMP_CharacterInfo>();
            var links = new List<TMP_LinkInfo>();
            var shown = new StringBuilder();
            int linkStart = -1;
            string linkId = null;
            string s = m_text ?? "";
            for (int i = 0; i < s.Length; i++) {
                if (s[i] == '<') {
                    int end = s.IndexOf('>', i);
                    // Every span from a '<' to the next '>' is dropped, while TextMeshPro shows
                    // tags it does not recognise as plain text.
                    if (end > i) {
                        string tag = s.Substring(i + 1, end - i - 1);
                        Match m = Regex.Match(tag, "^link\\s*=\\s*\"?([^\"]*)\"?$");
                        if (m.Success) { linkStart = shown.Length; linkId = m.Groups[1].Value; }
                        else if (tag == "/link" && linkStart >= 0) {
                            var link = new TMP_LinkInfo();
                            link.linkTextfirstCharacterIndex = linkStart;
                            link.linkTextLength = shown.Length - linkStart;
                            link.m_LinkId = linkId;
                            links.Add(link);
                            linkStart = -1;
                        }
                        i = end;
                        continue;
                    }
                }
                var ci = new TMP_CharacterInfo();
                ci.character = s[i];
                ci.index = i;
                ci.isVisible = !char.IsWhiteSpace(s[i]);
                ci.vertexIndex = chars.Count * 4;
                chars.Add(ci);
                shown.Append(s[i]);
            }
            info.characterCount = chars.Count;
            info.characterInfo = chars.ToArray();
            info.linkCount = links.Count;
            info.linkInfo = links.ToArray();
            var mesh = new TMP_MeshInfo();
            mesh.colors32 = new Color32[chars.Count * 4];
            // Every vertex gets the graphic's one colour; colour tags, which TextMeshPro applies
            // to individual characters, have no effect here.
            Color32 c = color;
            for (int i = 0; i < mesh.colors32.Length; i++) mesh.colors32[i] = c;
            info.meshInfo = new[] { mesh };
            m_textInfo = info;
        }

        /// <summary>
        /// Both overloads do nothing, so edits to meshInfo colours are never pushed anywhere;
        /// TextMeshPro uploads them to the rendered mesh.
        /// </summary>
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
        public void UpdateVertexData() { }
    }

    public partial class TextMeshProUGUI : TMP_Text { }

    public static partial class TMP_TextUtilities {
        public static bool IsIntersectingRectTransform(RectTransform rectTransform, Vector3 position, Camera camera) {
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, position, camera);
        }

        // No glyph layout is computed, so no link is ever under the pointer.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) { return -1; }
    }
}
