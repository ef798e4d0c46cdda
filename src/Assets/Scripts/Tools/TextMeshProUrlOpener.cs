/*
 * Highlights and opens links embedded in a TextMeshPro UGUI text. Each LateUpdate hit-tests the
 * mouse against the text rect and its links. It keeps the index of the hovered link and a
 * per-character snapshot of vertex colors, so it can repaint the old link when the pointer leaves.
 * A click looks up the link under the mouse and passes its link ID to Application.OpenURL.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TextMeshProUrlOpener : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private bool doesColorChangeOnHover = true;
    [SerializeField] private Color hoverColor = new Color(0.23529412f, 0.47058824f, 1f); // #3C78FF

    private TextMeshProUGUI _textMeshPro; 
    private Canvas _canvas;
    private Camera _camera;

    /// <summary>
    /// Set in Awake; when true, the hit tests get a null camera, which is what TMP_TextUtilities
    /// expects for overlay canvases.
    /// </summary>
    private bool screenSpaceOverlayCanvas = true;

    /// <summary>
    /// Index into textInfo.linkInfo of the highlighted link, or -1 when none is highlighted.
    /// </summary>
    private int pCurrentLink = -1;
    /// <summary>
    /// One entry per character of the highlighted link, each a full copy of that character's mesh
    /// colors32 array taken before recoloring.
    /// </summary>
    private List<Color32[]> pOriginalVertexColors = new List<Color32[]>();

    private void Awake()
    {
        screenSpaceOverlayCanvas = transform.GetComponentInParent<Canvas>().renderMode == RenderMode.ScreenSpaceOverlay;

        _textMeshPro = gameObject.GetComponent<TextMeshProUGUI>();
        _canvas = gameObject.GetComponentInParent<Canvas>();

        _camera = Camera.main;
    }

    private void LateUpdate()
    {
        var isHoveringObject = TMP_TextUtilities.IsIntersectingRectTransform(_textMeshPro.rectTransform, Input.mousePosition, screenSpaceOverlayCanvas ? null : _camera);

        // The link search runs only when the pointer is inside the rect; otherwise -1 stands for
        // "no link".
        int linkIndex = isHoveringObject ? TMP_TextUtilities.FindIntersectingLink(_textMeshPro, Input.mousePosition, screenSpaceOverlayCanvas ? null : _camera) : -1;

        // clear previous link selection if one existed.
        if (pCurrentLink != -1 && linkIndex != pCurrentLink)
        {
            if (pOriginalVertexColors.Count > 0)
            {
                // The restore callback reads the snapshot for character i at vertex vertIdx. For
                // example, the second character of a link whose vertices start at 44 gets
                // pOriginalVertexColors[1][44..47] back.
                SetLinkToColor(pCurrentLink, (linkIdx, vertIdx) => pOriginalVertexColors[linkIdx][vertIdx]);
            }
            // The list is cleared even when hover coloring is off, so stale snapshots never
            // restore a later link.
            pOriginalVertexColors.Clear();

            pCurrentLink = -1;
        }

        if (linkIndex != -1 && linkIndex != pCurrentLink)
        {
            pCurrentLink = linkIndex;

            if (doesColorChangeOnHover)
            {
                // The hover callback ignores both indices and paints every vertex of the link with
                // one color.
                pOriginalVertexColors = SetLinkToColor(linkIndex, delegate { return hoverColor; });
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(_textMeshPro, Input.mousePosition, screenSpaceOverlayCanvas ? null : _camera);

        if (linkIndex != -1)
        {
            var id = _textMeshPro.textInfo.linkInfo[linkIndex].GetLinkID();
            Debug.Log("Open url " + id);
            Application.OpenURL(id);
        }
    }


    /// <summary>
    /// Walks the characters of a link, copies each character's mesh color array before writing,
    /// then sets that character's four vertices from the callback. For a link of length 3 starting
    /// at character 10, characters 10, 11 and 12 are handled. If character 10's vertexIndex is 40,
    /// its vertices are 40 to 43. The vertex data is pushed to the mesh once, after the loop.
    /// </summary>
    private List<Color32[]> SetLinkToColor(int linkIndex, System.Func<int, int, Color32> colorForLinkAndVert)
    {
        TMP_LinkInfo linkInfo = _textMeshPro.textInfo.linkInfo[linkIndex];

        var oldVertColors = new List<Color32[]>();

        for (int i = 0; i < linkInfo.linkTextLength; i++)
        { // for each character in the link string
            int characterIndex = linkInfo.linkTextfirstCharacterIndex + i; // the character index into the entire text
            var charInfo = _textMeshPro.textInfo.characterInfo[characterIndex];
            int meshIndex = charInfo.materialReferenceIndex; // Get the index of the material / sub text object used by this character.
            int vertexIndex = charInfo.vertexIndex; // Get the index of the first vertex of this character.

            Color32[] vertexColors = _textMeshPro.textInfo.meshInfo[meshIndex].colors32; // the colors for this character

            // save orig colors
            oldVertColors.Add(vertexColors.ToArray());

            // Invisible characters such as spaces have no quad, so their vertices are left alone;
            // a snapshot is still stored so list positions match character offsets.
            if (charInfo.isVisible)
            {
                vertexColors[vertexIndex + 0] = colorForLinkAndVert(i, vertexIndex + 0);
                vertexColors[vertexIndex + 1] = colorForLinkAndVert(i, vertexIndex + 1);
                vertexColors[vertexIndex + 2] = colorForLinkAndVert(i, vertexIndex + 2);
                vertexColors[vertexIndex + 3] = colorForLinkAndVert(i, vertexIndex + 3);
            }
        }

        // Update Geometry
        _textMeshPro.UpdateVertexData(TMP_VertexDataUpdateFlags.All);
        return oldVertColors;
    }
}
