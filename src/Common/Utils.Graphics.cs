// Utils: colours, Standard-shader render modes, textures and sprites, QR codes (ZXing.Net), screenshots and line renderers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ZXing;
using ZXing.Common;

// The Standard shader's _Mode values; IsolationViewModule names them without the Utils prefix.
public enum RenderingMode {
    /// <summary>
    /// SetRenderMode switches on these numbers once they are cast to int, so each value here must
    /// stay equal to the matching case there and to the member of the nested Utils.RenderingMode.
    /// </summary>
    Opaque = 0,
    Cutout = 1,
    Fade = 2,
    Transparent = 3
}

public static partial class Utils {
    /// <summary>
    /// Mirrors the global enum value for value; the two SetRenderMode overloads cast either one to
    /// int, so a new member has to be added to both enums and handled in the switch.
    /// </summary>
    public enum RenderingMode {
        Opaque = 0,
        Cutout = 1,
        Fade = 2,
        Transparent = 3
    }

    #region Render mode
    public static void SetRenderMode(Material material, RenderingMode mode) {
        SetRenderMode(material, (int)mode);
    }

    public static void SetRenderMode(Material material, global::RenderingMode mode) {
        SetRenderMode(material, (int)mode);
    }

    // Sets up a Standard-shader material for _Mode 0 Opaque, 1 Cutout, 2 Fade or 3 Transparent: blend factors, depth write,
    // keywords and render queue, as Unity's material inspector does.
    public static void SetRenderMode(Material material, int mode) {
        if (material == null) {
            return;
        }
        // These equal UnityEngine.Rendering.BlendMode's Zero, One, SrcAlpha and OneMinusSrcAlpha,
        // which the Standard shader reads from _SrcBlend and _DstBlend.
        const int blendZero = 0, blendOne = 1, blendSrcAlpha = 5, blendOneMinusSrcAlpha = 10;
        // _Mode is written as given, so a value outside 0..3 is stored and still gets the opaque
        // setup of the default branch.
        material.SetFloat("_Mode", mode);
        switch (mode) {
            case 1:
                material.SetInt("_SrcBlend", blendOne);
                material.SetInt("_DstBlend", blendZero);
                // Cutout pixels are either kept or discarded by the alpha test, so they can still
                // write depth like opaque geometry.
                material.SetInt("_ZWrite", 1);
                material.EnableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                // 2450 is Unity's AlphaTest queue, drawn after opaque geometry (2000) so cut-out
                // edges sort against it.
                material.renderQueue = 2450;
                break;
            case 2:
                material.SetInt("_SrcBlend", blendSrcAlpha);
                material.SetInt("_DstBlend", blendOneMinusSrcAlpha);
                // Blended surfaces do not write depth, so geometry drawn behind them later in the
                // transparent queue is not hidden by them.
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.EnableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                // 3000 is the Transparent queue, drawn after the opaque and alpha-tested queues.
                material.renderQueue = 3000;
                break;
            case 3:
                // With _ALPHAPREMULTIPLY_ON the shader multiplies colour by alpha itself, hence a
                // source factor of One instead of SrcAlpha.
                material.SetInt("_SrcBlend", blendOne);
                material.SetInt("_DstBlend", blendOneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 3000;
                break;
            default:
                material.SetInt("_SrcBlend", blendOne);
                material.SetInt("_DstBlend", blendZero);
                material.SetInt("_ZWrite", 1);
                material.DisableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                // -1 makes the material use the queue declared by its shader again, undoing a
                // queue set by an earlier mode.
                material.renderQueue = -1;
                break;
        }
    }

    // True when the material shows a texture of its own (imported with the model): material animations leave it as it is.
    public static bool IsTextureDAE(Material material) {
        // Checking HasProperty first keeps GetTexture from being asked for a property that the
        // material's shader does not declare.
        return material != null && material.HasProperty("_MainTex") && material.GetTexture("_MainTex") != null;
    }
    #endregion

    #region Colours
    // The brand colour (purple) of the default buttons.
    public static Color32 GetDefaultSysazaColor {
        get { return new Color32(149, 28, 255, 255); }
    }

    // "#RRGGBBAA", read back with ColorUtility.TryParseHtmlString.
    public static string ColorToString(Color color) {
        // ToHtmlStringRGBA returns eight hex digits without the '#', which TryParseHtmlString
        // needs as a prefix.
        return "#" + ColorUtility.ToHtmlStringRGBA(color);
    }

    // Colour values of animations: "r;g;b;a" with components 0..1.
    public static string EncodeColor(Color color) {
        // The round-trip "R" format and the invariant culture keep '.' as the decimal separator on
        // every locale, e.g. Color(1, 0.5, 0, 1) gives "1;0.5;0;1", which ParseColor reads back to
        // the same floats.
        return string.Join(";", new[] { color.r, color.g, color.b, color.a }.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
    }

    // Reads "r;g;b[;a]" (0..1, '.' or ',' decimals), "r,g,b[,a]", "RGBA(r, g, b, a)" or "#RRGGBB[AA]";
    // Color(-1, -1, -1, -1) when the text is no colour.
    public static Color ParseColor(string text) {
        // All four components at -1 mark failure; callers compare the result with this value
        // rather than getting null.
        Color invalid = new Color(-1, -1, -1, -1);
        if (string.IsNullOrWhiteSpace(text)) {
            return invalid;
        }
        string s = text.Trim();
        // A "#RRGGBB" text without alpha comes back from ColorUtility with alpha 1.
        if (s.StartsWith("#", StringComparison.Ordinal)) {
            Color html;
            return ColorUtility.TryParseHtmlString(s, out html) ? html : invalid;
        }
        if (s.StartsWith("RGBA(", StringComparison.OrdinalIgnoreCase) || s.StartsWith("RGB(", StringComparison.OrdinalIgnoreCase)) {
            // "RGBA(1.000, 0.500, 0.000, 1.000)" becomes "1.000; 0.500; 0.000; 1.000" here; the
            // spaces stay in each part and go to TryParseFloat as they are.
            s = s.Substring(s.IndexOf('(') + 1).TrimEnd(')');
            s = s.Replace(',', ';');
        }
        // Without ';', commas separate the components.
        string[] parts = s.Contains(";") ? s.Split(';') : s.Split(',');
        // Because ';' is preferred as the separator, "1;0,5;0" yields the three parts "1", "0,5"
        // and "0", while "1,0.5,0" has no ';' and is split on commas.
        if (parts.Length < 3 || parts.Length > 4) {
            return invalid;
        }
        // Alpha starts at 1 and is overwritten only when a fourth part is present.
        float[] values = new float[4] { 0f, 0f, 0f, 1f };
        for (int i = 0; i < parts.Length; i++) {
            if (!TryParseFloat(parts[i], out values[i])) {
                return invalid;
            }
        }
        return new Color(values[0], values[1], values[2], values[3]);
    }

    // Reads "r;g;b[;a]" (or ',' / space separated) with components 0..255; null when the text is no colour.
    public static Color? Parse255Color(string text) {
        if (string.IsNullOrWhiteSpace(text)) {
            return null;
        }
        // RemoveEmptyEntries lets a comma followed by a space, as in "255, 128, 0", still count as
        // three parts.
        string[] parts = text.Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 3 || parts.Length > 4) {
            return null;
        }
        // A missing alpha defaults to 255, i.e. opaque; "255;128;0" gives (1, 0.502, 0, 1), and
        // the values are not clamped.
        float[] values = new float[4] { 255f, 255f, 255f, 255f };
        for (int i = 0; i < parts.Length; i++) {
            if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i])) {
                return null;
            }
        }
        return new Color(values[0] / 255f, values[1] / 255f, values[2] / 255f, values[3] / 255f);
    }

    // Perceived brightness 0..1 (Rec. 601 luma).
    public static float GetColorBrigthness(Color color) {
        // Alpha is ignored; pure red gives 0.299, pure green 0.587, and white gives 1.
        return 0.299f * color.r + 0.587f * color.g + 0.114f * color.b;
    }

    public static bool ColorIsDark(Color color) {
        // The comparison is strict, so a brightness of exactly 0.5 does not count as dark.
        return GetColorBrigthness(color) < 0.5f;
    }

    // The `count` dominant colours of the texture: pixels closer than `tolerance` (RGB distance) are grouped, the largest
    // groups give their mean colour. Fewer groups than asked repeat the last one.
    public static Color[] GetMostPresentColorsOnTexture(Texture2D texture, float tolerance, int count) {
        // On empty input the array still has count entries, all of them default(Color) with every
        // component 0.
        Color[] result = new Color[Math.Max(0, count)];
        if (texture == null || count <= 0 || texture.width <= 0 || texture.height <= 0) {
            return result;
        }
        // Only about a 64 x 64 grid of pixels is sampled: a 1024-wide texture takes every 16th
        // column, one narrower than 128 takes every column; GetPixel needs the texture to be
        // readable.
        int stepX = Math.Max(1, texture.width / 64);
        int stepY = Math.Max(1, texture.height / 64);
        List<Vector4> sums = new List<Vector4>();
        List<int> counts = new List<int>();
        for (int y = 0; y < texture.height; y += stepY) {
            for (int x = 0; x < texture.width; x += stepX) {
                Color c = texture.GetPixel(x, y);
                int found = -1;
                for (int i = 0; i < sums.Count; i++) {
                    // A pixel joins the first group whose running mean is within tolerance, not
                    // the nearest one, and that mean shifts as pixels join; alpha is averaged but
                    // does not affect the distance.
                    Vector4 mean = sums[i] / counts[i];
                    float dr = mean.x - c.r, dg = mean.y - c.g, db = mean.z - c.b;
                    if (Mathf.Sqrt(dr * dr + dg * dg + db * db) <= tolerance) {
                        found = i;
                        break;
                    }
                }
                if (found < 0) {
                    sums.Add(new Vector4(c.r, c.g, c.b, c.a));
                    counts.Add(1);
                } else {
                    sums[found] += new Vector4(c.r, c.g, c.b, c.a);
                    counts[found]++;
                }
            }
        }
        // LINQ's OrderByDescending is stable, so groups with equal counts keep the order in which
        // their first pixel was met.
        List<int> order = Enumerable.Range(0, sums.Count).OrderByDescending(i => counts[i]).ToList();
        for (int k = 0; k < count; k++) {
            // With count 3 and only two groups, k = 2 clamps to order[1], so the last two results
            // are the same colour.
            int i = order[Math.Min(k, order.Count - 1)];
            Vector4 mean = sums[i] / counts[i];
            result[k] = new Color(mean.x, mean.y, mean.z, mean.w);
        }
        return result;
    }

    // A 256-texel gradient through the colours (first colour at the top when vertical, at the left otherwise).
    public static Texture2D CreateColorGradientTexture(Color[] colors, bool vertical, TextureWrapMode wrapMode, FilterMode filterMode, bool linear, bool mipmap) {
        const int size = 256;
        int width = vertical ? 1 : size;
        int height = vertical ? size : 1;
        // Both orientations hold exactly 256 texels, which is what SetPixels with the 256-colour
        // array needs.
        Texture2D texture = new Texture2D(width, height, TextureFormat.ARGB32, mipmap);
        texture.wrapMode = wrapMode;
        texture.filterMode = filterMode;
        Color[] pixels = new Color[size];
        for (int i = 0; i < size; i++) {
            // t runs from 0 at i = 0 to exactly 1 at i = 255, so both end texels hold the end
            // colours.
            float t = i / (float)(size - 1);
            // Texture rows go bottom-up: the top row is the first colour.
            pixels[i] = SampleGradient(colors, vertical ? 1f - t : t);
        }
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }

    private static Color SampleGradient(Color[] colors, float t) {
        if (colors == null || colors.Length == 0) {
            return Color.black;
        }
        if (colors.Length == 1) {
            return colors[0];
        }
        // With three colours and t = 0.75, scaled is 1.5, index 1, and the result lies halfway
        // between colors[1] and colors[2]; t = 1 gives scaled 2, index clamped to 1 and a lerp
        // factor of 1, i.e. the last colour.
        float scaled = Mathf.Clamp01(t) * (colors.Length - 1);
        int index = Math.Min((int)scaled, colors.Length - 2);
        return Color.Lerp(colors[index], colors[index + 1], scaled - index);
    }
    #endregion

    #region Textures and sprites
    public static Sprite CreateSpriteFromTexture2D(Texture2D texture) {
        if (texture == null) {
            return null;
        }
        // The sprite covers the whole texture with its pivot at the centre and the default of 100
        // pixels per unit.
        return Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    public static void CreateAndSetSpriteFromTexture2DToImage(Texture2D texture, Image image) {
        if (image == null) {
            return;
        }
        // A null texture produces a null sprite, which clears the image.
        image.sprite = CreateSpriteFromTexture2D(texture);
    }

    // A texture from PNG or JPG bytes (null when there are none).
    public static Texture2D ParseArrayOfByteToTexture2D(byte[] bytes) {
        if (bytes == null || bytes.Length == 0) {
            return null;
        }
        // The 2 x 2 size is only a starting point; LoadImage replaces the size and format with
        // those of the decoded image.
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(bytes);
        return texture;
    }

    // A QR code (or another ZXing format) of the text, black modules on white, width x height texels.
    public static Texture2D GenerateBarcode(string data, BarcodeFormat format, int width, int height) {
        MultiFormatWriter writer = new MultiFormatWriter();
        // Null text is encoded as an empty string; the texture is sized from the returned matrix,
        // so it may differ from the requested width and height.
        BitMatrix bitMatrix = writer.encode(data ?? "", format, Math.Max(1, width), Math.Max(1, height));
        Color[] pixels = new Color[bitMatrix.Width * bitMatrix.Height];
        int index = 0;
        for (int y = 0; y < bitMatrix.Height; y++) {
            for (int x = 0; x < bitMatrix.Width; x++) {
                // Texture rows go bottom-up, the matrix rows top-down.
                pixels[index++] = bitMatrix[x, bitMatrix.Height - 1 - y] ? Color.black : Color.white;
            }
        }
        Texture2D texture = new Texture2D(bitMatrix.Width, bitMatrix.Height);
        // Point filtering keeps module edges sharp when the texture is shown scaled.
        texture.filterMode = FilterMode.Point;
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }
    #endregion

    #region Screenshots
    // PNG of what the main camera sees, rendered at width x height.
    public static byte[] GetScreenshot(int width, int height, string name) {
        width = Math.Max(1, width);
        height = Math.Max(1, height);
        Camera camera = Camera.main;
        // The 24-bit depth buffer lets the camera's render depth-test the scene into this texture.
        RenderTexture renderTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
        // The active render texture is saved here and restored after the read, so that later
        // rendering is not left pointing at the temporary texture.
        RenderTexture previous = RenderTexture.active;
        if (camera != null) {
            RenderTexture previousTarget = camera.targetTexture;
            camera.targetTexture = renderTexture;
            RenderTexture.active = renderTexture;
            camera.Render();
            // The camera's own target is put back right after the one-off Render, so its normal
            // output is unchanged.
            camera.targetTexture = previousTarget;
        } else {
            // Without a main camera nothing is rendered; pixels are read from the new render
            // texture as it stands.
            RenderTexture.active = renderTexture;
        }
        Texture2D screenshot = new Texture2D(width, height, TextureFormat.ARGB32, false);
        // ReadPixels copies from RenderTexture.active, which is why the render texture was made
        // active above.
        screenshot.ReadPixels(new Rect(0, 0, width, height), 0, 0, false);
        screenshot.Apply();
        RenderTexture.active = previous;
        // Both temporary objects are destroyed once the PNG bytes exist, so repeated screenshots
        // do not accumulate GPU or texture memory.
        UnityEngine.Object.Destroy(renderTexture);
        byte[] png = screenshot.EncodeToPNG();
        UnityEngine.Object.Destroy(screenshot);
        return png;
    }

    public static string ScreenShotName(int width, int height) {
        // The local time goes down to the second, so two screenshots of the same size within one
        // second get the same name.
        return string.Format(CultureInfo.InvariantCulture, "screen_{0}x{1}_{2:yyyy-MM-dd_HH-mm-ss}.png", width, height, DateTime.Now);
    }

    // Asks where to save the image (name.png proposed) and writes it there.
    public static void DownloadImage(byte[] bytes, string name) {
        if (bytes == null || bytes.Length == 0) {
            return;
        }
        string fileName = string.IsNullOrEmpty(name) ? "screenshot" : name;
        // The callback runs when the dialog closes; an empty or null path means the user cancelled
        // and nothing is written.
        Crosstales.FB.FileBrowser.SaveFileAsync(path => {
            if (string.IsNullOrEmpty(path)) {
                return;
            }
            // ".png" is added only when the chosen path has no extension; any other extension the
            // user typed is kept.
            if (string.IsNullOrEmpty(Path.GetExtension(path))) {
                path += ".png";
            }
            File.WriteAllBytes(path, bytes);
            // The chosen folder is stored under "FileBrowserPath" once the file is written.
            PlayerPrefs.SetString("FileBrowserPath", Path.GetDirectoryName(path));
        }, "Save", GetPreviousOpenPath(), fileName, GetImageFiltersFileBrowser());
    }
    #endregion

    #region Line renderers
    // A child "name" of parent carrying a LineRenderer with the material, colour and alignment given.
    public static LineRenderer CreateLineRenderer(Transform parent, Material material, string name, Color color, LineAlignment alignment) {
        GameObject go = new GameObject(name);
        // Passing false keeps local values, and the resets below place the line at the parent's
        // origin with no rotation or scaling of its own.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
        LineRenderer lineRenderer = go.AddComponent<LineRenderer>();
        lineRenderer.material = material;
        lineRenderer.startColor = color;
        lineRenderer.endColor = color;
        lineRenderer.alignment = alignment;
        return lineRenderer;
    }

    public static void UpdateLineRendererAlphaColor(LineRenderer lineRenderer, float alpha) {
        if (lineRenderer == null) {
            return;
        }
        // Colours are structs, so each one is copied, changed and assigned back; setting .a on the
        // property directly would not reach the renderer.
        Color start = lineRenderer.startColor;
        Color end = lineRenderer.endColor;
        start.a = alpha;
        end.a = alpha;
        lineRenderer.startColor = start;
        lineRenderer.endColor = end;
    }
    #endregion
}
