// Replacement for the M3P backend: the scene XML documents (ModelScene.ManualLoadFromText) built from the stored player, sequences and steps.
// steplist: <Scene><DefaultState>{player default state}</DefaultState><POIs><POI><Id>{step id}</Id><Camera/><Scene3D/><Markers/></POI>...</POIs></Scene>
// sequencelist: a DefaultState whose Interface is "DefaultProjectPage", one POI "<playerId>|<sequenceId>" per sequence, texts as marker language ids.
using System.Linq;
using System.Security;
using System.Text;

namespace Backend {
    public static class SceneXml {
        static string Escape(string s) { return SecurityElement.Escape(s ?? ""); }

        static void Text(StringBuilder sb, string marker, LangText t) {
            if (t == null) return;
            sb.Append("<MarkerText><MarkerName>").Append(marker).Append("</MarkerName><LId>").Append(Escape(t.nameKey)).Append("</LId></MarkerText>");
        }

        // Without an image, the marker is still written, with a "null" address (the program's viewers skip those).
        static void Texture(StringBuilder sb, string marker, Attachment a, string api) {
            string id = a == null || string.IsNullOrEmpty(a.storageId) ? "null" : a.storageId;
            sb.Append("<MarkerTexture><MarkerName>").Append(marker).Append("</MarkerName><URL>").Append(Escape(api + "media/" + (id == "null" ? id : id + "/view")))
              .Append("</URL><SpriteName>").Append(Escape(id)).Append("</SpriteName></MarkerTexture>");
        }

        static string MediaType(string contentType) {
            contentType = contentType ?? "";
            if (contentType.StartsWith("image")) return "Picture";
            if (contentType.StartsWith("video")) return "Movie";
            if (contentType.StartsWith("audio")) return "Audio";
            return "Document";
        }

        public static string Steps(Player p, Sequence s, string api) {
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><Scene><DefaultState>");
            sb.Append(string.IsNullOrEmpty(p.defaultState) ? "<Id>Default</Id>" : p.defaultState).Append("</DefaultState><POIs>");
            foreach (var st in s.steps.OrderBy(x => x.Id)) {
                sb.Append("<POI><Id>").Append(st.id).Append("</Id>");
                if (!string.IsNullOrEmpty(st.Camera)) sb.Append("<Camera>").Append(st.Camera).Append("</Camera>");
                if (!string.IsNullOrEmpty(st.Scene3D)) sb.Append("<Scene3D>").Append(st.Scene3D).Append("</Scene3D>");
                var markers = new StringBuilder();
                Text(markers, "_MARKER_POI_TITLE_", st.nameLang);
                Text(markers, "_MARKER_POI_DESCRIPTION_", st.descriptionLang);
                foreach (var a in st.attachments.Where(a => !string.IsNullOrEmpty(a.storageId)))
                    markers.Append("<MediaMarker><MarkerName>").Append(Escape(a.storageId)).Append("</MarkerName><MediaType>").Append(MediaType(a.contentType))
                        .Append("</MediaType><IsLocalized>false</IsLocalized><Name>").Append(Escape(a.storageId)).Append("</Name><RealName>").Append(Escape(a.name))
                        .Append("</RealName><URL>").Append(Escape(api + "media/" + a.storageId + "/view")).Append("</URL></MediaMarker>");
                if (markers.Length > 0) sb.Append("<Markers>").Append(markers).Append("</Markers>");
                sb.Append("</POI>");
            }
            return sb.Append("</POIs></Scene>").ToString();
        }

        static void Header(StringBuilder sb, Project p, string api) {
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?><Scene><DefaultState><Id>Default</Id>");
            sb.Append("<Interface><InterfaceFileName>DefaultProjectPage</InterfaceFileName><InterfaceLocalization>resource</InterfaceLocalization>");
            sb.Append("<LoadingStyleFileName>LoadingScreen</LoadingStyleFileName><LoadingLocalization>resource</LoadingLocalization></Interface><Markers>");
            Text(sb, "_MARKER_MENU_TITLE_TEXT_", p.nameLang);
            Text(sb, "_MARKER_MENU_DESCRIPTION_TEXT_", p.descriptionLang);
            Texture(sb, "_MARKER_MENU_IMG_", p.thumbnail, api);
            sb.Append("</Markers></DefaultState><POIs>");
        }

        static void SequencePoi(StringBuilder sb, Player p, Sequence s, string api) {
            sb.Append("<POI><Id>").Append(p.id).Append('|').Append(s.id).Append("</Id><Markers>");
            Text(sb, "_MARKER_MENU_SCENE_TITLE_", s.nameLang);
            Text(sb, "_MARKER_MENU_SCENE_DESCRIP_", s.descriptionLang);
            Texture(sb, "_MARKER_MENU_SCENE_IMG_", s.thumbnail, api);
            sb.Append("</Markers></POI>");
        }

        public static string PlayerSequences(Player p, string api) {
            var sb = new StringBuilder();
            Header(sb, p, api);
            foreach (var s in p.sequences.OrderBy(x => x.order_id)) SequencePoi(sb, p, s, api);
            return sb.Append("</POIs></Scene>").ToString();
        }

        public static string ManuelSequences(Manuel m, Store store, string api) {
            var sb = new StringBuilder();
            Header(sb, m, api);
            foreach (var sc in m.sequencesContainer.OrderBy(x => x.order_id)) {
                Player owner;
                var s = store.FindSequence(sc.sequence_id, out owner);
                if (s != null) SequencePoi(sb, owner, s, api);
            }
            return sb.Append("</POIs></Scene>").ToString();
        }
    }
}
