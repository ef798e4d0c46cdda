// The project's static helper class Utils: files and paths, deep-link URLs, parsing, text, dates and lists; the other topics are in Utils.*.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public static partial class Utils {
    // Copies every file and sub-folder of src into dst (created when missing), overwriting files that are there.
    public static void CopyEntireDirectoryToAnotherDirectory(string src, string dst) {
        CopyEntireDirectoryToAnotherDirectory(src, dst, null);
    }

    /// <summary>
    /// root is the full path of the top destination, passed down unchanged so every level can skip
    /// it.
    /// </summary>
    private static void CopyEntireDirectoryToAnotherDirectory(string src, string dst, string root) {
        if (string.IsNullOrEmpty(src) || string.IsNullOrEmpty(dst) || !Directory.Exists(src)) {
            return;
        }
        // Full paths without a trailing separator, so "C:\a\" and "C:\a" compare equal.
        string from = Path.GetFullPath(src).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        string to = Path.GetFullPath(dst).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        root = root ?? to;
        // Source and destination are the same folder: nothing is copied.
        if (string.Equals(from, to, StringComparison.Ordinal)) {
            return;
        }
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from)) {
            // true overwrites a file already in the destination.
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
        }
        foreach (string dir in Directory.GetDirectories(from)) {
            string target = Path.Combine(to, Path.GetFileName(dir));
            // Don't recurse into the destination when it lies inside the source.
            if (string.Equals(Path.GetFullPath(dir), root, StringComparison.Ordinal)) {
                continue;
            }
            CopyEntireDirectoryToAnotherDirectory(dir, target, root);
        }
    }

    // Undoes what a browser or the OS does to a custom-scheme link (my3dviewer:{json}) before it reaches the app:
    // percent-escapes (%22 -> ", %7B -> {, %20 -> space ...), slashes put between the scheme and the JSON, and the
    // trailing slash (or closing quote of the command line) added after the JSON.
    public static string CorrectURLFromWeb(string url) {
        if (string.IsNullOrEmpty(url)) {
            return url;
        }
        string result = url;
        // Some browsers escape twice (%257B): decode until stable.
        for (int i = 0; i < 3; i++) {
            string decoded = Uri.UnescapeDataString(result);
            if (decoded == result) {
                break;
            }
            result = decoded;
        }
        result = result.Trim();
        // "my3dviewer://{...}" (an OS or browser writing the link as a URL with an authority) -> "my3dviewer:{...}".
        result = Regex.Replace(result, @":/+\{", ":{");
        // Everything after the last '}' is dropped when it is only slashes, backslashes, quotes or
        // spaces: 'my3dviewer:{"a":1}/"' -> 'my3dviewer:{"a":1}'. Otherwise a single trailing
        // slash is cut.
        int lastBrace = result.LastIndexOf('}');
        if (lastBrace >= 0 && result.IndexOf('{') >= 0 && result.Substring(lastBrace + 1).Trim('/', '\\', '"', '\'', ' ').Length == 0) {
            result = result.Substring(0, lastBrace + 1);
        } else if (result.EndsWith("/", StringComparison.Ordinal)) {
            result = result.Substring(0, result.Length - 1);
        }
        return result;
    }

    #region Files and paths
    // The working copy of the StreamingAssets: the boot scene copies them into the persistent data path, which can be written
    // (downloaded textures and cube maps are cached there).
    public static string GetStreamingAssetPathForCurrentPlatform() {
        return Application.persistentDataPath;
    }

    // Creates a folder given relative to GetStreamingAssetPathForCurrentPlatform() (e.g. "/Textures/CubeMaps/").
    public static void CreateDirectory(string relativePath) {
        // Leading slashes are trimmed so the parts join with one "/": "/Textures/CubeMaps/" ->
        // "<persistentDataPath>/Textures/CubeMaps/". A folder already there is left as it is.
        string path = GetStreamingAssetPathForCurrentPlatform() + "/" + (relativePath ?? "").TrimStart('/', '\\');
        Directory.CreateDirectory(path);
    }

    public static void SaveIOFileText(string path, string text) {
        // A bare file name has no folder part, so nothing is created and the path resolves against
        // the working directory. A null text writes an empty file, and an existing file is
        // overwritten.
        string dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir)) {
            Directory.CreateDirectory(dir);
        }
        File.WriteAllText(path, text ?? "");
    }

    // True when the app can write in its data folder (checked by writing and deleting a file).
    public static bool HasWriteAccess() {
        try {
            string dir = GetStreamingAssetPathForCurrentPlatform();
            Directory.CreateDirectory(dir);
            // A fresh name each time, so the probe never overwrites or deletes an existing file.
            // Any failure, the delete included, gives false.
            string probe = Path.Combine(dir, ".write_access_" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(probe, "ok");
            File.Delete(probe);
            return true;
        } catch (Exception) {
            return false;
        }
    }

    // Path, on the download server, of a texture package built for this platform: Textures/<folder>/<platform>/<name>.
    public static string ComposeTexturePathForCurrentPlatform(string textureName, string folderType) {
        // e.g. ("sky", "CubeMaps") on Windows -> "Textures/CubeMaps/StandaloneWindows/sky".
        return "Textures/" + folderType + "/" + GetPlatformFolderName() + "/" + textureName;
    }

    private static string GetPlatformFolderName() {
        // Folders are named after Unity's build targets. Any platform other than Windows and macOS
        // gets the Linux one.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
            return "StandaloneWindows";
        }
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) {
            return "StandaloneOSX";
        }
        return "StandaloneLinux64";
    }

    // MIME type of a file from its extension (uploads to the backend).
    public static string GetTypeFileFromPath(string path) {
        // Case-insensitive: "photo.JPG" -> image/jpeg. No extension, or an unlisted one, gives
        // application/octet-stream.
        string ext = (Path.GetExtension(path ?? "") ?? "").TrimStart('.').ToLowerInvariant();
        switch (ext) {
            case "png": return "image/png";
            case "jpg":
            case "jpeg": return "image/jpeg";
            case "gif": return "image/gif";
            case "bmp": return "image/bmp";
            case "svg": return "image/svg+xml";
            case "webp": return "image/webp";
            case "mp4": return "video/mp4";
            case "webm": return "video/webm";
            case "mov": return "video/quicktime";
            case "avi": return "video/x-msvideo";
            case "mp3": return "audio/mpeg";
            case "wav": return "audio/wav";
            case "pdf": return "application/pdf";
            case "txt": return "text/plain";
            case "csv": return "text/csv";
            case "json": return "application/json";
            case "xml": return "application/xml";
            case "zip": return "application/zip";
            case "glb": return "model/gltf-binary";
            case "gltf": return "model/gltf+json";
            case "stl": return "model/stl";
            case "obj": return "model/obj";
            case "step":
            case "stp": return "model/step";
            default: return "application/octet-stream";
        }
    }
    #endregion

    #region Parsing
    // Parses a float written with '.' or ',' as decimal separator; 0 when the text is not a number.
    public static float ParseFloat(string text) {
        float value;
        // "0" also gives 0. Use TryParseFloat where a failure must be told apart.
        return TryParseFloat(text, out value) ? value : 0f;
    }

    public static bool TryParseFloat(string text, out float value) {
        value = 0f;
        if (string.IsNullOrWhiteSpace(text)) {
            return false;
        }
        // Commas become points, so "1,5" -> 1.5 and "1,234" -> 1.234. Invariant culture keeps the
        // result independent of the machine's locale.
        string s = text.Trim().Replace(',', '.');
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    public static List<string> ParseStringAndReturnList(string text, char separator, bool removeEmptyAndTrim) {
        if (string.IsNullOrEmpty(text)) {
            return new List<string>();
        }
        // "a, ,b" with ',' -> ["a", " ", "b"], or ["a", "b"] when removeEmptyAndTrim. Null or ""
        // gives an empty list.
        IEnumerable<string> parts = text.Split(separator);
        if (removeEmptyAndTrim) {
            parts = parts.Select(p => p.Trim()).Where(p => p.Length > 0);
        }
        return parts.ToList();
    }

    // Replaces every whitespace character of text by replacement.
    public static string RemoveAllWhitespace(string text, string replacement) {
        if (text == null) {
            return null;
        }
        // Each whitespace character, tabs and line breaks included, is replaced on its own: "a  b"
        // with "_" -> "a__b".
        return Regex.Replace(text, @"\s", replacement ?? "");
    }

    public static bool IsDigitsOnly(string text) {
        if (string.IsNullOrEmpty(text)) {
            return false;
        }
        foreach (char c in text) {
            // ASCII digits only. A sign or a decimal point gives false.
            if (c < '0' || c > '9') {
                return false;
            }
        }
        return true;
    }

    public static int FindOccurenceCharInString(string text, char c) {
        if (text == null) {
            return 0;
        }
        int count = 0;
        foreach (char ch in text) {
            if (ch == c) {
                count++;
            }
        }
        return count;
    }

    // Replaces what comes before the first separator ("Root/a/b" -> "0/a/b"); the whole text when there is no separator.
    public static string ReplaceBeforeFirstOccurence(string text, string separator, string replacement) {
        if (text == null) {
            return null;
        }
        // The separator is kept: ("Root/a/b", "/", "0") -> "0/a/b". A null or empty separator, or
        // one not found, returns replacement alone.
        int index = string.IsNullOrEmpty(separator) ? -1 : text.IndexOf(separator, StringComparison.Ordinal);
        return index < 0 ? replacement : replacement + text.Substring(index);
    }

    // Thumbnails travel in the scene XML as base64 text.
    public static string ParseArrayByteToString(byte[] bytes) {
        return bytes == null ? "" : Convert.ToBase64String(bytes);
    }

    public static byte[] ParseStringToArrayByte(string text) {
        if (string.IsNullOrEmpty(text)) {
            return new byte[0];
        }
        try {
            // Text that is not base64 gives an empty array, like empty input.
            return Convert.FromBase64String(text.Trim());
        } catch (FormatException) {
            return new byte[0];
        }
    }

    public static void MoveItemInList<T>(List<T> list, int oldIndex, int newIndex) {
        // newIndex is read in the list after the removal and clamped: moving index 0 to 5 in [a,
        // b, c] gives [b, c, a]. A negative newIndex moves the item to the front.
        if (list == null || oldIndex < 0 || oldIndex >= list.Count || oldIndex == newIndex) {
            return;
        }
        T item = list[oldIndex];
        list.RemoveAt(oldIndex);
        list.Insert(Mathf.Clamp(newIndex, 0, list.Count), item);
    }
    #endregion

    #region Text
    private static readonly Regex EmailRegex = new Regex(@"^[^@\s;,]+@[^@\s;,]+\.[^@\s;,]+$", RegexOptions.Compiled);

    public static bool IsValidEmail(string email) {
        if (string.IsNullOrWhiteSpace(email)) {
            return false;
        }
        string e = email.Trim();
        // ".." is rejected on either side of the '@'.
        if (!EmailRegex.IsMatch(e) || e.Contains("..")) {
            return false;
        }
        try {
            return new System.Net.Mail.MailAddress(e).Address == e;
        } catch (FormatException) {
            return false;
        }
    }

    // Text keys mark a link as [link]words[/link] (or [link0]...[/link0] ... when a text has several, linkId being the suffix);
    // the words become a TextMeshPro link to url (TextMeshProUrlOpener opens the link id), coloured and underlined.
    // A "{link}" marker (with the same suffix) is replaced by the url itself as the link's text.
    public static string ReplaceLinkWithUrl(string text, string url, string linkId = "", string colorHex = "") {
        if (string.IsNullOrEmpty(text)) {
            return text;
        }
        string id = linkId ?? "";
        string open = "[link" + id + "]";
        string close = "[/link" + id + "]";
        string result = text;
        // With linkId "" only [link]...[/link] match. [link0] pairs are left for a call with "0".
        int start = result.IndexOf(open, StringComparison.Ordinal);
        while (start >= 0) {
            int end = result.IndexOf(close, start + open.Length, StringComparison.Ordinal);
            // An opening marker without its closing one links all the rest of the text.
            string words = end < 0 ? result.Substring(start + open.Length) : result.Substring(start + open.Length, end - start - open.Length);
            string after = end < 0 ? "" : result.Substring(end + close.Length);
            result = result.Substring(0, start) + BuildLink(url, words, colorHex) + after;
            start = result.IndexOf(open, StringComparison.Ordinal);
        }
        // e.g. "See {link}" with url u -> "See <link="u"><u>u</u></link>".
        return result.Replace("{link" + id + "}", BuildLink(url, url, colorHex));
    }

    private static string BuildLink(string url, string words, string colorHex) {
        // Nesting is <link> outside, then <color>, then <u>: ("u", "here", "#F00") ->
        // <link="u"><color=#F00><u>here</u></color></link>.
        string inner = "<u>" + words + "</u>";
        if (!string.IsNullOrEmpty(colorHex)) {
            inner = "<color=" + colorHex + ">" + inner + "</color>";
        }
        return "<link=\"" + url + "\">" + inner + "</link>";
    }

    /// <summary>
    /// A match may not follow a quote, '=', '&gt;', '/' or a letter or digit, so URLs in attributes
    /// or right after a tag are skipped, as is "xwww.". A URL stops at whitespace, '&lt;', '&gt;'
    /// or a quote.
    /// </summary>
    private static readonly Regex UrlRegex = new Regex(@"(?<![""=>/\w])((?:https?://|www\.)[^\s<>""]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    // Turns every bare URL of the text (http://, https://, www.) into a clickable link; URLs already inside a <link> stay as they are.
    public static string ConverFindAndConvertStringToUrlInString(this string text) {
        if (string.IsNullOrEmpty(text)) {
            return text;
        }
        StringBuilder sb = new StringBuilder();
        int pos = 0;
        while (pos < text.Length) {
            int linkStart = text.IndexOf("<link", pos, StringComparison.OrdinalIgnoreCase);
            string segment = linkStart < 0 ? text.Substring(pos) : text.Substring(pos, linkStart - pos);
            sb.Append(UrlRegex.Replace(segment, m => {
                string url = m.Groups[1].Value.TrimEnd('.', ',', ';', ':', ')', '!', '?');
                string tail = m.Groups[1].Value.Substring(url.Length);
                string target = url.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? "https://" + url : url;
                return BuildLink(target, url, "") + tail;
            }));
            if (linkStart < 0) {
                break;
            }
            // An existing <link>...</link> is copied unchanged. One with no closing tag takes the
            // rest of the text.
            int linkEnd = text.IndexOf("</link>", linkStart, StringComparison.OrdinalIgnoreCase);
            int next = linkEnd < 0 ? text.Length : linkEnd + "</link>".Length;
            sb.Append(text, linkStart, next - linkStart);
            pos = next;
        }
        return sb.ToString();
    }

    // Text keys carry "{date}" where the date goes (written dd/MM/yyyy).
    public static string ReplaceDateInText(string text, DateTime date) {
        if (text == null) {
            return null;
        }
        // Invariant culture keeps '/' as the separator. With another culture, "/" in the format
        // becomes that culture's date separator.
        return text.Replace("{date}", date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
    }

    // Text keys carry "{value}" where the value goes.
    public static string ReplaceValueInText(string text, string value) {
        if (text == null) {
            return null;
        }
        return text.Replace("{value}", value ?? "");
    }

    // Texts from the scene documents come HTML-escaped (twice for the external viewer's datakit documents): decodes the
    // entities (&amp; &lt; &#39; ...) and the written "\n" line breaks.
    public static string SpecialCaracterHandle(string text, bool escapedTwice = false) {
        if (string.IsNullOrEmpty(text)) {
            return text;
        }
        // escapedTwice: "&amp;lt;" -> "&lt;" -> "<".
        string result = WebUtility.HtmlDecode(text);
        if (escapedTwice) {
            result = WebUtility.HtmlDecode(result);
        }
        // The written "\r\n" pair is replaced first. Replacing "\n" first would leave a written
        // "\r" before each line break.
        return result.Replace("\\r\\n", "\n").Replace("\\n", "\n");
    }

    // Removes what XML can't carry (control characters other than tab and line breaks, the byte-order mark), so that
    // the text loads with XmlReader and names compare equal however they were read.
    public static string GetCleanedSpecialCharacterString(string text) {
        if (string.IsNullOrEmpty(text)) {
            return text;
        }
        StringBuilder sb = new StringBuilder(text.Length);
        foreach (char c in text) {
            // The byte-order mark and the non-characters U+FFFE and U+FFFF are not allowed in XML
            // 1.0.
            if (c == '\uFEFF' || c == '\uFFFE' || c == '\uFFFF') {
                continue;
            }
            // The other C0 control characters are not allowed in XML 1.0 either.
            if (c < 0x20 && c != '\t' && c != '\n' && c != '\r') {
                continue;
            }
            sb.Append(c);
        }
        return sb.ToString();
    }
    #endregion

    #region Dates
    // Backend timestamps are milliseconds since 1970-01-01 UTC.
    public static DateTime TimeSTampToDateTime(long timestampMs) {
        // Converted to the machine's time zone. A value outside DateTimeOffset's range throws
        // ArgumentOutOfRangeException.
        return DateTimeOffset.FromUnixTimeMilliseconds(timestampMs).LocalDateTime;
    }

    public static string TimeStampToDateTimeString(long timestampMs) {
        return TimeSTampToDateTime(timestampMs).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
    }

    public static DateTime GetCurrentDate() {
        return DateTime.Now;
    }

    // Whole calendar days from first to second (negative when second is earlier).
    public static int SubstarctTwoDateReturnDay(DateTime first, DateTime second) {
        // Times of day are dropped: 23:59 to 00:01 the next day counts 1, and 00:01 to 23:59 the
        // same day counts 0.
        return (second.Date - first.Date).Days;
    }
    #endregion
}
