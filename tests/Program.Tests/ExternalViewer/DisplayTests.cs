// External viewer: render styles kept in the settings, screenshots and the viewer's thumbnail.
using System;
using System.IO;
using System.Net.Http;
using UnityEngine;
using Xunit;

namespace Program.Tests.ExternalViewer {
    public class DisplayTests : IClassFixture<Servers> {
        readonly Servers _s;
        public DisplayTests(Servers s) { _s = s; }

        static HeaderMenuExternalViewer Header => Play.Ui<HeaderMenuExternalViewer>("_headerMenuExternalViewer");
        static MeshRenderer Cube => GameObject.Find("Cube").GetComponent<MeshRenderer>();

        [Fact]
        public void WiredOrthographicStyleIsAppliedAndKeptForTheNextStart() {
            Assert.True(Play.Viewer());
            Header.OnClickOnWiredToggle();
            Header.OnClickOnPerspectiveToggle(false);
            ControlerExternalViewer.Instance.ChangeAntiAliasingLevel(4);
            Assert.False(Cube.enabled);
            Assert.True(Camera.main.orthographic);
            Assert.Equal(4, QualitySettings.antiAliasing);

            Assert.True(Play.Viewer(nextStart: true));
            Assert.Equal(DisplayStyling.EdgeOnly, My3DplayerManager.Instance.DisplayStyling);
            Assert.False(Cube.enabled);
            Assert.False(My3DplayerManager.Instance.Perspective);   // kept; the page's camera (its ModelSceneProjection) sets the projection on load
            Assert.Equal(4, QualitySettings.antiAliasing);

            Header.OnClickOnShadedTOggle();
            Assert.True(Cube.enabled);
        }

        [Fact]
        public void ScreenshotIsWrittenToTheFileChosen() {
            Assert.True(Play.Viewer());
            string file = Path.Combine(EngineHost.PersistentDataPath, "shot.png");
            EngineHost.SetFileDialogAnswer(file);
            Header.OnClickOnTakeScreenshotButton();
            Assert.True(Play.Until(() => File.Exists(file)));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(file)[..4]);
        }

        [Fact]
        public void ImageOpenedAsThumbnailIsSentToTheDocumentServer() {
            Assert.True(Play.Viewer());
            string file = Path.Combine(EngineHost.PersistentDataPath, "mine.png");
            File.WriteAllBytes(file, new Texture2D(4, 4).EncodeToPNG());
            EngineHost.SetFileDialogAnswer(file);
            Play.ShowManagementPanel();
            Play.Get<UIPrintScreenExternalViewerPanel>(Play.Ui<SettingsMenuExternalView>("_settingsMenu"), "_printScreenPanel").OnClickOpenImage();
            using var http = new HttpClient();
            byte[] Stored() => http.GetByteArrayAsync(_s.Url + "datakit/documents/sample-cube/files/thumbnail.png").GetAwaiter().GetResult();
            Assert.True(Play.Until(() => Stored().AsSpan().SequenceEqual(File.ReadAllBytes(file)), 300));
        }
    }
}
