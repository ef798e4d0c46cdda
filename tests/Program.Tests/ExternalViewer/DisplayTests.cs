// External viewer: render styles and the background colour kept in the settings, screenshots and the viewer's thumbnail.
using System;
using System.IO;
using System.Net.Http;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace Program.Tests.ExternalViewer {
    /// <summary>
    /// With IClassFixture, xUnit builds one Servers instance, shares it among all the tests of this
    /// class and disposes it after them.
    /// </summary>
    public class DisplayTests : IClassFixture<Servers> {
        readonly Servers _s;
        public DisplayTests(Servers s) { _s = s; }

        /// <summary>
        /// Each of these getters finds its object again on every access, so after a restart with
        /// nextStart the asserts reach the objects of the new scene.
        /// </summary>
        static HeaderMenuExternalViewer Header => Play.Ui<HeaderMenuExternalViewer>("_headerMenuExternalViewer");
        static MeshRenderer Cube => GameObject.Find("Cube").GetComponent<MeshRenderer>();
        static MeshRenderer Ground() => Play.Get<GameObject>(ViewExternalViewer.Instance, "_flatCylinderGroundInstance").GetComponent<MeshRenderer>();

        // The header's style toggles; the render panel's reflection and ground buttons (UIButtonRenderHeaderMenuExternalViewer)
        // call the view's handlers, the options popup the anti-aliasing level.
        [Fact]
        public void RenderStylesAreAppliedAndKeptForTheNextStart() {
            Assert.True(Play.Viewer());
            var options = Play.Options();
            options.OnClickChangeAntiAliasingLevel(8);   // "very high quality" in its list, applied
            // The Apply button commits the popup's choice, and the asserts below read the level
            // back from QualitySettings.
            options.OnClickApplyButton();
            // The wired toggle turns off the cube's mesh renderer, and the restart check below
            // finds the EdgeOnly style for it.
            Header.OnClickOnWiredToggle();
            // Passing false to the perspective toggle makes the main camera orthographic.
            Header.OnClickOnPerspectiveToggle(false);
            // With ambient occlusion on, the cube casts shadows, which is checked through its
            // shadow casting mode.
            Header.OnClickOnAmbientOcclusionToggle(true);
            Assert.False(Cube.enabled);
            Assert.True(Camera.main.orthographic);
            Assert.Equal(8, QualitySettings.antiAliasing);
            Assert.Equal(ShadowCastingMode.On, Cube.shadowCastingMode);

            ViewExternalViewer.Instance.ReflectionProbeHandler(ReflectionProbeStyling.ReflectionProbeTwo);
            Assert.Equal(ReflectionProbeStyling.ReflectionProbeTwo, My3DplayerManager.Instance.ReflectionProbeStyling);
            // The skybox can change after the handler returns, so Play.Until polls until its
            // texture carries the expected name.
            Assert.True(Play.Until(() => RenderSettings.skybox != null && RenderSettings.skybox.GetTexture("_Tex")?.name == "env12"));   // its cube map from the download site
            ViewExternalViewer.Instance.ReflectionProbeHandler(ReflectionProbeStyling.ReflectionProbeNone);
            Assert.Null(RenderSettings.skybox);   // no cube map reflected
            ViewExternalViewer.Instance.GroundHandler(GroundStyling.GroundVisible);
            // When the ground is visible, the shadow distance is set to the camera's far clip
            // plane.
            Assert.Equal(Camera.main.farClipPlane, QualitySettings.shadowDistance);   // shadows on the ground as far as the view goes
            Assert.True(Ground().isVisible);
            Assert.True(Ground().bounds.max.y <= Cube.GetComponent<Collider>().bounds.min.y);   // under the model
            ViewExternalViewer.Instance.GroundHandler(GroundStyling.GroundInvisible);
            Assert.False(Ground().isVisible);
            ViewExternalViewer.Instance.GroundHandler(GroundStyling.NoGround);
            // NoGround deactivates the ground object itself, while GroundInvisible only leaves it
            // unseen.
            Assert.False(Ground().gameObject.activeSelf);
            Vector3 size = Cube.GetComponent<Collider>().bounds.size;   // the renderer is off in the wired style
            // Without a ground, the shadow distance is three times the model's largest extent,
            // compared to three decimals. For example, a collider of 1 × 2 × 0.5 gives 2 × 3 = 6.
            Assert.Equal(Mathf.Max(size.x, size.y, size.z) * 3, QualitySettings.shadowDistance, 3);

            // Restarting with nextStart checks that the display style, projection flag,
            // anti-aliasing level and shadow casting were kept in the settings.
            Assert.True(Play.Viewer(nextStart: true));
            Assert.Equal(DisplayStyling.EdgeOnly, My3DplayerManager.Instance.DisplayStyling);
            Assert.False(Cube.enabled);
            Assert.False(My3DplayerManager.Instance.Perspective);   // kept; the page's camera (its ModelSceneProjection) sets the projection on load
            Assert.Equal(8, QualitySettings.antiAliasing);
            Assert.Equal(ShadowCastingMode.On, Cube.shadowCastingMode);

            // Shaded with edges turns the renderer back on and sets ShowEdge. Plain shaded keeps
            // the renderer on but clears ShowEdge.
            Header.OnClickOnShadedWithEdgeToggle();
            Assert.True(Cube.enabled);
            Assert.True(My3DplayerManager.Instance.ShowEdge);
            Header.OnClickOnShadedTOggle();
            Assert.True(Cube.enabled);
            Assert.False(My3DplayerManager.Instance.ShowEdge);
            Header.OnClickOnAmbientOcclusionToggle(false);
            // Turning ambient occlusion off sets the cube's shadow casting back to Off.
            Assert.Equal(ShadowCastingMode.Off, Cube.shadowCastingMode);
        }

        // The bottom colour of the background image (a gradient texture) behind the model.
        static Color Background() => ((Texture2D)GameObject.Find("ImageBackground").GetComponent<UnityEngine.UI.Image>().material.mainTexture).GetPixel(0, 0);

        [Fact]
        public void BackgroundColourPickedInTheOptionsPopupIsShownAndKeptForTheNextStart() {
            Assert.True(Play.Viewer());
            var options = Play.Options();
            var picker = Play.Get<ColorPickerEnvironment>(options, "_colorPickerEnvironment");
            EngineHost.RunFrames(1);
            var palette = Play.Get<GameObject>(picker, "_colorPalette").GetComponent<UnityEngine.UI.Image>();
            Color picked = palette.sprite.texture.GetPixel(40, 200);   // a yellow
            // The picked colour must differ from the current background, or the equality checks
            // that follow would prove nothing.
            Assert.NotEqual(picked, Background());
            // The mouse is put at the palette's position plus the same (40, 200) offset used to
            // sample the texture, so the click on the palette meets that pixel.
            EngineHost.SetMousePosition((Vector2)palette.transform.position + new Vector2(40, 200));
            picker.OnClickPaletteButton();
            options.OnClickApplyButton();
            // The colour appears on the background once Apply is clicked, and the restart below
            // shows it was kept.
            Assert.Equal(picked, Background());

            Assert.True(Play.Viewer(nextStart: true));
            Assert.Equal(picked, Background());
        }

        [Fact]
        public void ScreenshotIsWrittenToTheFileChosen() {
            Assert.True(Play.Viewer());
            string file = Path.Combine(EngineHost.PersistentDataPath, "shot.png");
            // The file dialog's answer is set beforehand, so the screenshot command writes to this
            // path with no user choice.
            EngineHost.SetFileDialogAnswer(file);
            Header.OnClickOnTakeScreenshotButton();
            // The file may appear only after the call returns, so Play.Until polls for it.
            Assert.True(Play.Until(() => File.Exists(file)));
            // The range [..4] takes bytes 0 to 3, which must be the start of the PNG signature:
            // 0x89 followed by "PNG".
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(file)[..4]);
        }

        [Fact]
        public void ImageOpenedAsThumbnailIsSentToTheDocumentServer() {
            Assert.True(Play.Viewer());
            string file = Path.Combine(EngineHost.PersistentDataPath, "mine.png");
            // A 4 × 4 texture encoded as PNG gives a small, valid image to open as the thumbnail.
            File.WriteAllBytes(file, new Texture2D(4, 4).EncodeToPNG());
            EngineHost.SetFileDialogAnswer(file);
            Play.ShowManagementPanel();
            Play.Get<UIPrintScreenExternalViewerPanel>(Play.Ui<SettingsMenuExternalView>("_settingsMenu"), "_printScreenPanel").OnClickOpenImage();
            using var http = new HttpClient();
            // Each call downloads the sample-cube document's current thumbnail from the test
            // server and blocks until it arrives.
            byte[] Stored() => http.GetByteArrayAsync(_s.Url + "datakit/documents/sample-cube/files/thumbnail.png").GetAwaiter().GetResult();
            // Polls, with a larger limit of 300 passed to Play.Until, until the stored thumbnail
            // equals the local file byte for byte.
            Assert.True(Play.Until(() => Stored().AsSpan().SequenceEqual(File.ReadAllBytes(file)), 300));
        }
    }
}
