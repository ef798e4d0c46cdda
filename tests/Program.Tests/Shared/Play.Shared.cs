// Helpers of the shared tests: servers whose download site says something else, the message popup on screen and its buttons.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Program.Tests {
    // The servers' replacement with a copy of its download site where some files are rewritten (service status, version files).
    public sealed class SiteServers : Servers {
        /// <summary>
        /// The base Servers is started with "--site" and the path of the rewritten copy.
        /// </summary>
        public SiteServers(params (string file, string content)[] files) : base("--site", CopySite(files)) { }

        static string CopySite((string file, string content)[] files) {
            // A random folder name for each instance keeps two SiteServers from writing into the
            // same copy.
            string site = Path.Combine(Path.GetTempPath(), "m3p-tests", "site-" + Path.GetRandomFileName());
            foreach (string f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "site"), "*", SearchOption.AllDirectories)) {
                string to = Path.Combine(site, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "site"), f));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            // These files are written after the copy, so they replace copied files of the same
            // name. A new file's folder must already exist in the copy, or WriteAllText throws.
            foreach (var (file, content) in files) File.WriteAllText(Path.Combine(site, file), content);
            return site;
        }
    }

    public static partial class Play {
        // The message popup on screen (null if none is shown).
        public static MessagePopupView Popup() {
            var popup = UnityEngine.Object.FindObjectOfType<MessagePopupView>();
            // A popup object that is kept but hidden counts as none.
            return popup != null && popup.gameObject.activeInHierarchy ? popup : null;
        }

        // What the web page's JavaScript does: SendMessage on the bridge object by its name.
        public static void FromPage(string method, string arg = null) => GameObject.Find("ExternDialControler").SendMessage(method, arg);

        public static string PopupTitleId() => Popup() == null ? null : Get<LanguageText>(Popup(), "_titleText").LanguageID;
    }
}
