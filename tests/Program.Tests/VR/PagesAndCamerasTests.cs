// The radial menu's pages and cameras on a model of two pages (the first with two cameras), opened from its card's viewer button.
// Its own class: the servers of this class keep the pages written here, the other classes' sample model has one page.
using System.IO;
using System.Net.Http;
using System.Text;
using UnityEngine;
using Xunit;

namespace Program.Tests.VR {
    /// <summary>
    /// Its own servers, so that the two pages written here do not reach the other classes.
    /// </summary>
    public class PagesAndCamerasTests : IClassFixture<Servers> {
        readonly Servers _s;
        public PagesAndCamerasTests(Servers s) { _s = s; }

        // The sample document's pages, written as the viewer saves them (its scene XML on the document server): the default
        // state of the seed, page 1 with a second camera, page 2 with the first camera only.
        void WriteTwoPages() {
            // The seed is found two levels above the data path.
            string state = File.ReadAllText(Path.Combine(Application.dataPath, "../../stubs/Backend/seed/files/sample-defaultstate.xml"));
            // This adds a camera with id 1 after the last one. It only has an effect if the seed
            // has exactly "</Position></Positions>"; otherwise page 1 keeps one camera.
            string twoCameras = state.Replace("</Position></Positions>", "</Position><Position><id>1</id><Lid /><CameraPosition><x>-0.2</x><y>0.1</y><z>0.25</z></CameraPosition>"
                + "<CameraZoom>0.5</CameraZoom><TargetName /><TargetPosition><x>0</x><y>0</y><z>0</z></TargetPosition></Position></Positions>");
            // Both pages reuse the default state, and their ids are changed from Default to
            // Outside and Inside.
            string xml = "<Scene><DefaultState>" + state + "</DefaultState><POIs><POI>" + twoCameras.Replace("<Id>Default</Id>", "<Id>Outside</Id>")
                + "</POI><POI>" + state.Replace("<Id>Default</Id>", "<Id>Inside</Id>") + "</POI></POIs></Scene>";
            using var http = new HttpClient();
            // The write is synchronous, and a status that is not a success code throws, so a
            // failed write fails the test before the scene starts.
            http.PutAsync(_s.Url + "datakit/documents/" + Play.SampleDocument + "/datas", new StringContent(xml, Encoding.UTF8)).GetAwaiter().GetResult().EnsureSuccessStatusCode();
        }

        [Fact]
        public void RadialMenuGoesToTheNextAndPreviousPageAndCameraAndBack() {
            // The pages are written before the scene starts, so the viewer loads them.
            WriteTwoPages();
            Play.VRScene();
            Play.VRViewerModel();
            Assert.Equal(2, ModelPreview.Instance.GetPOICount());
            Play.Radial(5);   // pages and cameras
            CurrentPageAndCameraVR panel = Play.Find<CurrentPageAndCameraVR>();
            string page = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Page"), camera = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Camera");
            // The text is 1-based, while the POI index and the camera index are 0-based: Shown(2,
            // 1) expects POI 1 and camera 0.
            void Shown(int p, int c) {
                Assert.Equal(page + " " + p + " - " + camera + " " + c, Play.Field<TMPro.TextMeshProUGUI>(panel, "_text").text);
                Assert.Equal(p - 1, ModelPreview.Instance.Scene.GetCurrentPOIindex());
                Assert.Equal(c - 1, ModelSceneCamera.m_cameraPositionIndex);
            }
            Shown(1, 1);
            // On this page, 2 and 4 are the previous and next page, and 1 and 5 the previous and
            // next camera.
            Play.Radial(2);   // no page before the first
            Shown(1, 1);
            Play.Radial(5);   // next camera
            Shown(1, 2);
            Play.Radial(5);   // no camera after it
            Shown(1, 2);
            Play.Radial(1);   // previous camera
            Shown(1, 1);
            Play.Radial(4);   // next page
            // Changing page starts again at its first camera.
            Shown(2, 1);
            Play.Radial(4);   // no page after it
            Shown(2, 1);
            Play.Radial(2);   // previous page
            Shown(1, 1);
            Play.Radial(7);   // back to the main menu: the page and camera panel goes
            Assert.False(panel.gameObject.activeSelf);
        }
    }
}
