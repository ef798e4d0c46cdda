// scratch (jobspreview): to be removed
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Program.Tests.Preview {
    public class PreviewScratch : IClassFixture<Servers> {
        readonly ITestOutputHelper _out;
        public PreviewScratch(ITestOutputHelper o) { _out = o; }
        [Fact]
        public void Smoke() {
            EngineHost.LogToConsole = false;
            Play.Scene("my3DplayerPreview");
            EngineHost.RunFrames(60);
            var footer = Play.Field<GameObject>(ViewPreview.Instance, "_FooterPrefab").GetComponent<Footer3DViewPreview>();
            var poi = Play.Field<GameObject>(footer, "_PoiPrefab").GetComponent<PoiElementViewPreview>();
            Play.Field<TMPro.TextMeshProUGUI>(poi, "_title").gameObject.AddComponent<LanguageText>();
            Messenger.Broadcast<string>("_ON_END_EDIT_PLAYER_INFO_", "SAMPLE01");
            Messenger.Broadcast("_ON_CLICK_DOWNLOAD_PLAYER_");
            Play.Until(() => LocalProjectsManager.Instance.GetMergedList().m_Projects.Exists(p => p.GetId() != ""), 2000);
            EngineHost.RunFrames(60);
            var ps = UnityEngine.Object.FindObjectOfType<PlayersSelectionViewPreview>();
            _out.WriteLine("cards: " + ps.GetComponentsInChildren<PlayerViewPreview>().Length);
            var card = ((GameObject)EngineHost.GetField(ps, "_playersContainer")).GetComponentInChildren<PlayerViewPreview>();
            card.OnClickOnPlayer();
            Play.Until(() => UnityEngine.Object.FindObjectOfType<SequenceViewPreview>() != null, 600);
            EngineHost.RunFrames(30);
            _out.WriteLine("seq page: " + (UnityEngine.Object.FindObjectOfType<SequencesSelectionViewPreview>() != null) + " loading=" + AbstractView.AbstractInstance.IsLoadingScreen);
            var seq = UnityEngine.Object.FindObjectOfType<SequenceViewPreview>();
            _out.WriteLine("param " + EngineHost.GetField(seq, "_param"));
            seq.OnClickOnSequence();
            Play.Until(() => ModelPreview.Instance.Scene != null && ModelPreview.Instance.Scene.IsScene3D() && !AbstractView.AbstractInstance.IsLoadingScreen, 1500);
            EngineHost.RunFrames(30);
            _out.WriteLine("3D: " + (ModelPreview.Instance.Scene?.IsScene3D()) + " poi=" + ModelPreview.Instance.Scene?.GetCurrentPOIindex() + " loading=" + AbstractView.AbstractInstance.IsLoadingScreen);
            footer = UnityEngine.Object.FindObjectOfType<Footer3DViewPreview>();
            footer.OnClickNextButton(); EngineHost.RunFrames(30);
            _out.WriteLine("after next poi=" + ModelPreview.Instance.Scene?.GetCurrentPOIindex());
            footer.OnClickNextButton(); EngineHost.RunFrames(30);
            _out.WriteLine("after next poi=" + ModelPreview.Instance.Scene?.GetCurrentPOIindex() + " endpopup=" + ViewPreview.Instance.IsOpenPublicatePlayerPopup());
            foreach (var f in System.IO.Directory.GetFiles(EngineHost.PersistentDataPath, "*", System.IO.SearchOption.AllDirectories)) _out.WriteLine(f);
            foreach (var e in EngineHost.LoggedExceptions.Take(10)) _out.WriteLine("EXC " + e);
            foreach (var e in EngineHost.LoggedErrors.Take(20)) _out.WriteLine("ERR " + e);
            _out.WriteLine("scenes: " + string.Join(",", EngineHost.SceneRequests));
            _out.WriteLine("missing: " + string.Join(",", Host.Scenes.MissingTypes));
        }
    }
}
