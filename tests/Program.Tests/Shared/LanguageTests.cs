// Languages: the interface language picked in the language list relabels the interface and is kept at the next start.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Shared {
    public class LanguageTests {
        static string QuitPopupTitle() {
            EngineHost.PressKey(KeyCode.Escape);
            EngineHost.RunFrames(1);
            EngineHost.ReleaseKey(KeyCode.Escape);
            EngineHost.RunFrames(1);
            return Play.Get<LanguageText>(Play.Popup(), "_titleText").GetComponent<TextMeshProUGUI>().text;
        }

        [Fact]
        public void PickingFrenchInTheLanguageListRelabelsTheInterfaceAndIsKeptAtTheNextStart() {
            Play.GlobalScene();
            Play.Until(() => Play.Idle);
            Assert.Equal("Quit", QuitPopupTitle());

            // The language list of a page (LanguesChangerView on a GenericListView), as a prefab carries it.
            var changer = Object.Instantiate(Host.Scenes.Template("LanguesChanger", "LanguesChangerView"), GameObject.Find("Canvas").transform);
            EngineHost.RunFrames(2);
            var french = changer.GetComponentsInChildren<GenericListElementView>().Single(e => Play.Get<LanguageText>(e, "_languageText").LanguageID == "INTERNALM3PSYSAZA_LanguageFR");
            french.GetComponent<Button>().onClick.Invoke();
            EngineHost.RunFrames(2);

            Assert.Equal("Quitter", Play.Get<LanguageText>(Play.Popup(), "_titleText").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("Annuler", InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_Cancel"));
            Assert.Equal("0", PlayerPrefs.GetString("InternLang"));

            Play.Restart("my3DplayerGlobal");
            Play.Until(() => Play.Idle);
            Assert.Equal("Quitter", QuitPopupTitle());
        }
    }
}
