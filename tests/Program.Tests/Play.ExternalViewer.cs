// Helpers of the external viewer tests: opening a published model in the viewer the way the global page does, and its UI parts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using UnityEngine;

namespace Program.Tests {
    public static partial class Play {
        public const string SampleDocument = "sample-cube";

        // The global page's "open in the external viewer" (ControlerGlobal.ForceOpenCurrentModelInExternal) with a
        // publication id, logged in as the seed user or not; true once the model and its UI are loaded.
        // nextStart: the program's next start (the settings the run before kept).
        public static bool Viewer(bool logIn = false, string id = SampleDocument, bool nextStart = false) {
            // Logging in opens the global scene. Without it the scene is loaded, or restarted on a
            // next start, and given two frames to start.
            if (logIn) LogIn(nextStart: nextStart);
            else { if (nextStart) Restart("my3DplayerGlobal"); else Scene("my3DplayerGlobal"); EngineHost.RunFrames(2); }
            ControlerGlobal.Instance.ForceOpenCurrentModelInExternal(id);
            // (With the edges shown from the start, IsModelLoaded stays false: the model is loaded once they are drawn.)
            bool loaded = Until(() => GameObject.Find("ControlerExternalViewer") != null && (ControlerExternalViewer.Instance.IsModelLoaded || ControlerExternalViewer.Instance.IsShowEgde())
                && !AbstractView.AbstractInstance.IsLoadingScreen, 1500);
            // The first page's opening goes on after the loading screen (its animations played, the camera moved to the page's view).
            Vector3 last = Vector3.positiveInfinity;
            int still = 0;
            // The camera counts as settled after 30 frames in a row at one position, with at most
            // 500 tries. Starting from infinity, the first frame never counts. A camera that never
            // settles does not change the result.
            if (loaded) Until(() => { Vector3 p = Camera.main.transform.position; still = p == last ? still + 1 : 0; last = p; return still == 30; }, 500);
            return loaded;
        }

        // The seed's cube as the document server's converter writes models, in millimetres (the viewer's unit: its near clip
        // plane is 5 units away at least) with an unscaled node, centred at (x, y, 0), published as a new document; returns its id.
        public static string PublishMillimetreCube(Servers s, float x = 0, float y = 0) {
            byte[] glb = MillimetreCube(out JsonNode gltf, out XDocument xml);
            // Only the node moves. The vertices stay centred on the origin.
            gltf["nodes"][0]["translation"] = new JsonArray(x, y, 0);
            return Publish(s, glb, gltf, xml, "cube.glb");
        }

        // The seed's cube.glb, its JSON and Assembly.xml with the vertices and the edges in millimetres (times 1000).
        static byte[] MillimetreCube(out JsonNode gltf, out XDocument xml) {
            // The seed folder is found from Application.dataPath.
            string seed = Path.Combine(Application.dataPath, "../../stubs/Backend/seed/files");
            byte[] glb = File.ReadAllBytes(Path.Combine(seed, "cube.glb"));
            int jsonLength = BitConverter.ToInt32(glb, 12);
            gltf = JsonNode.Parse(Encoding.UTF8.GetString(glb, 20, jsonLength));
            // The mesh's POSITION attribute gives the accessor index of the vertices.
            JsonNode positions = gltf["accessors"][(int)gltf["meshes"][0]["primitives"][0]["attributes"]["POSITION"]];
            // The data starts after the JSON chunk, the binary chunk's 8-byte header and the
            // buffer view's offset, which is 0 when absent.
            int at = 20 + jsonLength + 8 + ((int?)gltf["bufferViews"][(int)positions["bufferView"]]["byteOffset"] ?? 0);
            // Three floats per vertex, 4 bytes each, each scaled in place. For example, 0.05
            // becomes 50.
            for (int i = 0; i < (int)positions["count"] * 3; i++)
                BitConverter.TryWriteBytes(new Span<byte>(glb, at + i * 4, 4), BitConverter.ToSingle(glb, at + i * 4) * 1000);
            // The accessor's min and max bounds are scaled too, so they keep matching the data.
            foreach (string bound in new[] { "min", "max" })
                positions[bound] = new JsonArray(positions[bound].AsArray().Select(v => (JsonNode)((double)v * 1000)).ToArray());
            xml = XDocument.Load(Path.Combine(seed, "Assembly.xml"));
            foreach (XElement pnt in xml.Descendants("Pnt"))
                pnt.Value = string.Join(";", pnt.Value.Split(';').Select(v => (double.Parse(v, System.Globalization.CultureInfo.InvariantCulture) * 1000).ToString(System.Globalization.CultureInfo.InvariantCulture)));
            return glb;
        }

        // The seed's cube.glb with its JSON chunk replaced.
        static byte[] Glb(byte[] glb, JsonNode gltf) {
            int jsonLength = BitConverter.ToInt32(glb, 12);
            string text = gltf.ToJsonString();
            byte[] json = Encoding.UTF8.GetBytes(text.PadRight((text.Length + 3) / 4 * 4));
            using var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(glb, 0, 8);
            // Same total as the 12-byte header + 8 + the new JSON + the rest of the old file after
            // its JSON.
            w.Write(20 + json.Length + glb.Length - 20 - jsonLength);
            w.Write(json.Length);
            w.Write(glb, 16, 4);
            w.Write(json);
            // The binary chunk follows unchanged.
            w.Write(glb, 20 + jsonLength, glb.Length - 20 - jsonLength);
            return ms.ToArray();
        }

        // The model (as Glb) and its Assembly.xml as a user's files, in a folder of their own; returns the model's path.
        public static string ModelFile(byte[] glb, JsonNode gltf, XDocument xml, string name) {
            // A random folder per call, so the model and its Assembly.xml never meet another
            // test's files.
            string folder = Path.Combine(Path.GetTempPath(), "m3p-tests", "model-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            xml.Save(Path.Combine(folder, "Assembly.xml"));
            File.WriteAllBytes(Path.Combine(folder, name), Glb(glb, gltf));
            return Path.Combine(folder, name);
        }

        // The model (as Glb) and the Assembly.xml, posted to the document server; returns the new id.
        static string Publish(Servers s, byte[] glb, JsonNode gltf, XDocument xml, string name) {
            using var form = new MultipartFormDataContent {
                { new ByteArrayContent(Glb(glb, gltf)), "file", name },
                { new ByteArrayContent(Encoding.UTF8.GetBytes(xml.ToString())), "file", "Assembly.xml" }
            };
            using var http = new HttpClient();
            // The model and its Assembly.xml go in one multipart post, both under the field name
            // "file".
            string info = http.PostAsync(s.Url + "datakit/documents", form).GetAwaiter().GetResult().Content.ReadAsStringAsync().GetAwaiter().GetResult();
            return JsonNode.Parse(info)["id"].GetValue<string>();
        }

        // An assembly of three parts side by side along X (the seed's cube, in millimetres, 150 apart: Base at 0, Wheel, Axle),
        // each a component of the Assembly.xml, published as a new document; returns its id. (asFile: as a user's model file, its path.)
        public static string PublishThreeParts(Servers s, bool asFile = false) {
            string seed = Path.Combine(Application.dataPath, "../../stubs/Backend/seed/files");
            byte[] glb = File.ReadAllBytes(Path.Combine(seed, "cube.glb"));
            int jsonLength = BitConverter.ToInt32(glb, 12);
            JsonNode gltf = JsonNode.Parse(Encoding.UTF8.GetString(glb, 20, jsonLength));
            XDocument xml = XDocument.Load(Path.Combine(seed, "Assembly.xml"));
            // The seed's first component is taken out and used as the template for every part.
            XElement components = xml.Root.Element("Component").Element("Components");
            XElement cube = components.Element("Component");
            cube.Remove();
            var nodes = new JsonArray();
            var roots = new JsonArray();
            string[] names = { "Base", "Wheel", "Axle" };
            for (int i = 0; i < names.Length; i++) {
                // The node's scale of 1000 makes the metre cube millimetres. Base is at 0, Wheel
                // at 150 and Axle at 300.
                nodes.Add(new JsonObject { ["name"] = names[i], ["mesh"] = 0, ["scale"] = new JsonArray(1000, 1000, 1000), ["translation"] = new JsonArray(i * 150, 0, 0) });
                roots.Add(i);
                // Each part is a deep copy of the template. The template itself was removed.
                var part = new XElement(cube);
                part.Element("Name").Value = names[i];
                part.Element("ID").Value = (i + 1).ToString();
                // MeshId follows the node index i, while every node draws mesh 0.
                part.Element("MeshId").Value = i.ToString();
                components.Add(part);
            }
            gltf["nodes"] = nodes;
            // The three nodes are the scene's roots.
            gltf["scenes"][0]["nodes"] = roots;
            return asFile ? ModelFile(glb, gltf, xml, "parts.glb") : Publish(s, glb, gltf, xml, "parts.glb");
        }

        // The millimetre cube (as PublishMillimetreCube) whose front face has two circle edges in its Assembly.xml, 10 in radius,
        // centred 20 left and right of the face's middle (as holes drawn on it); published as a new document, returns its id.
        public static string PublishMillimetreCubeWithTwoCircles(Servers s) {
            byte[] glb = MillimetreCube(out JsonNode gltf, out XDocument xml);
            // The circles are added to the first Edges element.
            XElement edges = xml.Descendants("Edges").First();
            foreach (string x in new[] { "20", "-20" })   // glTF space: the front face is at z = +50
                edges.Add(new XElement("Edge", new XElement("Circle", new XElement("Center", x + ";0;50"), new XElement("XDir", "1;0;0"),
                    new XElement("YDir", "0;1;0"), new XElement("ZDir", "0;0;1"), new XElement("Radius", "10"))));
            return Publish(s, glb, gltf, xml, "cube.glb");
        }

        // The options popup (header's options button) with "display the viewer management panel" checked and applied:
        // the settings menu and the minimal menu of the pages and cameras.
        public static void ShowManagementPanel() {
            var options = Options();
            options.OnClickDisplayViewerManagementPanel(true);
            options.OnClickApplyButton();
            // Two frames let the applied option build the panels.
            EngineHost.RunFrames(2);
        }

        // The options popup opened with the header's options button, its fields filled.
        public static OptionsPopupView Options() {
            Ui<HeaderViewExternalViewer>("_header").OnClickOnOptionsButton();
            var options = Get<OptionsPopupView>(AbstractView.AbstractInstance, "_optionsPopupView");
            // A frame lets the popup fill its fields.
            EngineHost.RunFrames(1);
            return options;
        }

        // True when every part of the model shows: between the camera's clip planes and inside the window.
        public static bool ModelInView() {
            var parts = ModelScene3D.SceneObjects.GetComponentsInChildren<MeshRenderer>();
            // A model with no renderers is never "in view". Only each part's bounds centre is
            // tested.
            return parts.Length > 0 && parts.All(r => {
                Vector3 p = Camera.main.WorldToScreenPoint(r.bounds.center);
                return p.z > Camera.main.nearClipPlane && p.z < Camera.main.farClipPlane && p.x >= 0 && p.x <= Screen.width && p.y >= 0 && p.y <= Screen.height;
            });
        }

        // The rows of a list panel of the settings menu (pages, cameras ...), and the names they show.
        public static List<BasicElementListSettingMenuExternalView> Rows(AbstractUIPanelExternalViewer panel) =>
            Get<DynamicListSettingMenuExternalView>(panel, "_genericListExternalView")?.ListOfBasicElement ?? new List<BasicElementListSettingMenuExternalView>();
        public static string[] RowNames(AbstractUIPanelExternalViewer panel) => Rows(panel).Select(r => Get<TMPro.TextMeshProUGUI>(r, "_textContent").text).ToArray();

        // A part of the viewer's UI that ViewExternalViewer instantiated (_settingsMenuExternalView, _instantBarExternalViewer ...).
        public static T Ui<T>(string field) => Get<T>(ViewExternalViewer.Instance, field);

        // A mouse click (press, a frame, release) where a world point shows on screen, with keys held meanwhile.
        public static void ClickOn(Vector3 world, int button = 0, params KeyCode[] held) {
            Vector3 p = Camera.main.WorldToScreenPoint(world);
            EngineHost.SetMousePosition(new Vector2(p.x, p.y));
            // The keys are held before the press and released after the release, so the click is
            // seen with them.
            foreach (KeyCode k in held) EngineHost.PressKey(k);
            // These frames let the pointer's new position register before the press.
            EngineHost.RunFrames(3);
            EngineHost.PressMouseButton(button);
            EngineHost.RunFrames(1);
            EngineHost.ReleaseMouseButton(button);
            EngineHost.RunFrames(2);
            foreach (KeyCode k in held) EngineHost.ReleaseKey(k);
            EngineHost.RunFrames(1);
        }

        // A mouse drag between two screen points (a button pressed, the mouse moved a few pixels a frame, released), keys held meanwhile.
        public static void Drag(Vector2 from, Vector2 to, int button = 0, params KeyCode[] held) {
            EngineHost.SetMousePosition(from);
            foreach (KeyCode k in held) EngineHost.PressKey(k);
            EngineHost.RunFrames(2);
            EngineHost.PressMouseButton(button);
            EngineHost.RunFrames(1);
            // Twenty steps end exactly on the target. For example, from (0,0) to (200,100) the
            // mouse moves 10 by 5 pixels a frame.
            for (int i = 1; i <= 20; i++) {
                EngineHost.SetMousePosition(Vector2.Lerp(from, to, i / 20f));
                EngineHost.RunFrames(1);
            }
            EngineHost.ReleaseMouseButton(button);
            EngineHost.RunFrames(2);
            foreach (KeyCode k in held) EngineHost.ReleaseKey(k);
            EngineHost.RunFrames(1);
        }

        // A key pressed for a frame.
        public static void Key(KeyCode key) {
            EngineHost.PressKey(key);
            // One frame with the key down, so a press-this-frame check sees it.
            EngineHost.RunFrames(1);
            EngineHost.ReleaseKey(key);
            EngineHost.RunFrames(1);
        }

        // The message key of the message popup on screen, or null.
        public static string ShownPopupMessageId() {
            var popup = UnityEngine.Object.FindObjectOfType<MessagePopupView>();
            // A popup kept in the scene but hidden counts as none.
            return popup != null && popup.gameObject.activeInHierarchy ? Get<LanguageText>(popup, "_messageText").LanguageID : null;
        }

        // The pages (POI elements of the scene XML) saved on the document server for a document, or null when none is saved.
        public static List<XElement> SavedPageElements(Servers s, string id = SampleDocument) {
            using var http = new HttpClient();
            string json = http.GetStringAsync(s.Url + "datakit/documents/" + id + "/datas").GetAwaiter().GetResult();
            // "value" is null when no scene XML is saved, and the method then returns null.
            string xml = JsonDocument.Parse(json).RootElement.GetProperty("value").GetString();
            return xml == null ? null : XDocument.Parse(xml).Root.Element("POIs").Elements("POI").ToList();
        }

        // The names of the pages saved on the document server for a document (its scene XML), or null when none is saved.
        public static List<string> SavedPages(Servers s, string id = SampleDocument) {
            using var http = new HttpClient();
            string json = http.GetStringAsync(s.Url + "datakit/documents/" + id + "/datas").GetAwaiter().GetResult();
            string xml = JsonDocument.Parse(json).RootElement.GetProperty("value").GetString();
            // Each POI's Id text is read. A POI without an Id gives null.
            return xml == null ? null : XDocument.Parse(xml).Root.Element("POIs").Elements("POI").Select(p => (string)p.Element("Id")).ToList();
        }
    }
}
