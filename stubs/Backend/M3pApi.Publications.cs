// Replacement for the M3P backend: publications, media (multipart upload, view, delete) and the translation CSV files under /api/.
// transfile: "Key;FR;EN;ES;IT;DE" then one line per text of the project (keys PTex<id>, STex<id>, TName<id>, EAnn<id>...); POST updates the texts it names.
// langfile: "Code;Name" then one line per language, in the column order of transfile.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend {
    public static partial class M3pApi {
        static readonly string[] Langs = { "FR", "EN", "ES", "IT", "DE" };
        static readonly string[] LangNames = { "Français", "English", "Español", "Italiano", "Deutsch" };

        static void MapPublications(RouteGroupBuilder api) {
            api.MapPost("/publications/{id:int}", (HttpContext c, int id) => {
                var p = _store.FindProject(id);
                if (!Mine(c, p)) return NotFound("project");
                // An organisation that has not paid for the editor gets publications that end after 4 days (the page says so).
                if (p.publication == null)
                    p.publication = _store.Stamp(new Publication {
                        pubCode = _store.NewPubCode(), version = "1", enabled = true,
                        timeout = CurrentUser(c).organisation.canUseEditorFatClient ? "" : FreeTimeout
                    });
                else {
                    p.publication.enabled = true;
                    p.publication.version = (int.Parse(p.publication.version ?? "0") + 1).ToString();
                    _store.Stamp(p.publication);
                }
                p.published = true;
                Touch(p);
                return Store.Json(p.publication);
            });
            api.MapGet("/publications/{id:int}", (HttpContext c, int id) => {
                var p = _store.FindProject(id);
                return p?.publication == null ? NotFound("publication") : Store.Json(p.publication);
            });
            api.MapPost("/publications/{id:int}/config", async (HttpContext c, int id) => {
                var p = _store.FindProject(id);
                var cfg = Parse<PublicationConfig>(await Body(c));
                if (!Mine(c, p) || p.publication == null || cfg == null) return NotFound("publication");
                long delay;
                // delay and timeout are the publication's life in ms from its creation, "" for no end.
                p.publication.timeout = cfg.expires && long.TryParse(cfg.delay, out delay) && delay > 0 ? delay.ToString() : "";
                if (cfg.access == "private" && !string.IsNullOrEmpty(cfg.pwd))
                    p.publication.cryptedPassword = cfg.pwd == p.publication.cryptedPassword ? cfg.pwd : Crypt(cfg.pwd);
                else
                    p.publication.cryptedPassword = null;
                _store.Stamp(p.publication);
                Touch(p);
                return Store.Json(p.publication);
            });
            api.MapPut("/publications/{id:int}/changePubCode", (HttpContext c, int id) => {
                var p = _store.FindProject(id);
                if (!Mine(c, p) || p.publication == null) return NotFound("publication");
                p.publication.pubCode = _store.NewPubCode();
                _store.Stamp(p.publication);
                Touch(p);
                return Store.Json(p.publication);
            });
            api.MapDelete("/publications/{id:int}/delete", (HttpContext c, int id) => {
                var p = _store.FindProject(id);
                if (!Mine(c, p) || p.publication == null) return NotFound("publication");
                p.publication = null;
                p.published = false;
                Touch(p);
                return Results.Ok();
            });
            api.MapPost("/publications/sendMail", async (HttpContext c) => SendMail(Parse<Mail>(await Body(c)), null));
            api.MapPost("/publications/sendMailV2", async (HttpContext c) => SendMail(Parse<Mail>(await Body(c)), (string)c.Request.Query["type"] ?? ""));
            api.MapGet("/publications/pubCode/{code}", (string code) => ByCode(code, null));
            api.MapGet("/publications/pubCode/{code}/player", (string code) => ByCode(code, false));
            api.MapGet("/publications/pubCode/{code}/viewer", (string code) => ByCode(code, true));
        }

        const string FreeTimeout = "345600000";

        static string Crypt(string pwd) {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(pwd))).ToLowerInvariant();
        }

        static IResult SendMail(Mail m, string type) {
            if (m == null || string.IsNullOrEmpty(m.recipients)) return Results.BadRequest();
            if (!_store.Players.Concat<Project>(_store.Manuels).Any(p => p.publication != null && p.publication.pubCode == m.pubCode)) return NotFound("publication");
            m.type = type ?? "V1";
            m.sent = Store.Now;
            _store.Mails.Add(m);
            return Results.Ok();
        }

        // The published project; /viewer and /player go to its associated viewer (empty default state) or player.
        static IResult ByCode(string code, bool? viewer) {
            var p = _store.Players.Concat<Project>(_store.Manuels).FirstOrDefault(x => x.publication != null && x.publication.pubCode == code && x.publication.enabled);
            if (p == null) return NotFound("publication");
            long end;
            if (long.TryParse(p.publication.timeout, out end) && end > 0 && p.publication.created + end < Store.Now)
                return Results.Text("publication expired", "text/plain", statusCode: 404);
            var pl = p as Player;
            if (viewer != null && pl != null && pl.IsViewer != viewer.Value) {
                var other = pl.associatedModels.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Select(_store.FindPlayer).FirstOrDefault(x => x != null && x.IsViewer == viewer.Value);
                if (other == null) return NotFound(viewer.Value ? "viewer" : "player");
                return Store.Json(other);
            }
            return Store.Json(p);
        }

        static void MapMedia(RouteGroupBuilder api) {
            api.MapPost("/media/upload", async (HttpContext c) => {
                if (!c.Request.HasFormContentType) return Results.BadRequest();
                var form = await c.Request.ReadFormAsync();
                var f = form.Files.GetFile("file");
                if (f == null) return Results.BadRequest();
                using (var ms = new MemoryStream()) {
                    await f.CopyToAsync(ms);
                    return Store.Json(_store.AddMedia(f.FileName, f.ContentType, ms.ToArray()));
                }
            });
            api.MapGet("/media/{id}", (string id) => _store.Medias.ContainsKey(id) ? Store.Json(_store.Medias[id].info) : NotFound("media"));
            api.MapGet("/media/{id}/view", (string id) => {
                Media m;
                return _store.Medias.TryGetValue(id, out m) ? Results.Bytes(m.data, m.info.contentType ?? "application/octet-stream") : NotFound("media");
            });
            api.MapDelete("/media/{id}", (string id) => _store.Medias.Remove(id) ? Results.Ok() : NotFound("media"));

            api.MapGet("/players/{id:int}/transfile", (HttpContext c, int id) => { var p = _store.FindProject(id) as Player; return p == null ? NotFound("player") : Csv(Texts(p)); });
            api.MapGet("/manuels/{id:int}/transfile", (HttpContext c, int id) => { var m = _store.FindProject(id) as Manuel; return m == null ? NotFound("manual") : Csv(Texts(m)); });
            api.MapPost("/players/{id:int}/transfile", async (HttpContext c, int id) => {
                var p = _store.FindProject(id) as Player;
                return !Mine(c, p) ? NotFound("player") : await ReadCsv(c, p, Texts(p));
            });
            api.MapPost("/manuels/{id:int}/transfile", async (HttpContext c, int id) => {
                var m = _store.FindProject(id) as Manuel;
                return !Mine(c, m) ? NotFound("manual") : await ReadCsv(c, m, Texts(m));
            });
            api.MapGet("/players/{id:int}/langfile", (int id) => _store.FindProject(id) is Player ? LangFile() : NotFound("player"));
            api.MapGet("/manuels/{id:int}/langfile", (int id) => _store.FindProject(id) is Manuel ? LangFile() : NotFound("manual"));
        }

        static IResult LangFile() {
            var sb = new StringBuilder("Code;Name\n");
            for (int i = 0; i < Langs.Length; i++) sb.Append(Langs[i]).Append(';').Append(LangNames[i]).Append('\n');
            return Results.Text(sb.ToString(), "text/csv; charset=utf-8");
        }

        // Every text of a project, with the setter that copies its value in the project's language back into the plain field.
        static List<KeyValuePair<LangText, Action<string>>> Texts(Project p) {
            var l = new List<KeyValuePair<LangText, Action<string>>>();
            Action<LangText, Action<string>> add = (t, set) => { if (t != null) l.Add(new KeyValuePair<LangText, Action<string>>(t, set)); };
            add(p.nameLang, v => p.name = v);
            add(p.descriptionLang, v => p.description = v);
            var sequences = new List<Sequence>();
            if (p is Player) sequences.AddRange(((Player)p).sequences.OrderBy(x => x.order_id));
            else
                foreach (var sc in ((Manuel)p).sequencesContainer.OrderBy(x => x.order_id)) {
                    Player owner;
                    var found = _store.FindSequence(sc.sequence_id, out owner);
                    if (found != null) sequences.Add(found);
                }
            foreach (var s in sequences) {
                add(s.nameLang, v => s.name = v);
                add(s.descriptionLang, v => s.description = v);
                foreach (var st in s.steps.OrderBy(x => x.Id)) {
                    add(st.nameLang, v => st.name = v);
                    add(st.descriptionLang, v => st.description = v);
                    foreach (var a in st.annotations) add(a.nameLang, v => a.name = v);
                }
            }
            return l;
        }

        static string Cell(string v) { return (v ?? "").Replace("\r", "").Replace("\n", "\\n").Replace(";", ","); }

        static IResult Csv(List<KeyValuePair<LangText, Action<string>>> texts) {
            var sb = new StringBuilder("Key;" + string.Join(";", Langs) + "\n");
            foreach (var kv in texts)
                sb.Append(kv.Key.nameKey).Append(';').Append(string.Join(";", Langs.Select(x => Cell(kv.Key.Get(x))))).Append('\n');
            return Results.Text(sb.ToString(), "text/csv; charset=utf-8");
        }

        static async Task<IResult> ReadCsv(HttpContext c, Project p, List<KeyValuePair<LangText, Action<string>>> texts) {
            if (!c.Request.HasFormContentType) return Results.BadRequest();
            var f = (await c.Request.ReadFormAsync()).Files.GetFile("file");
            if (f == null) return Results.BadRequest();
            string csv;
            using (var r = new StreamReader(f.OpenReadStream(), Encoding.UTF8)) csv = await r.ReadToEndAsync();
            var lines = csv.TrimStart('\uFEFF').Split('\n').Select(x => x.TrimEnd('\r')).ToList();
            if (lines.Count == 0) return Results.BadRequest();
            var head = lines[0].Split(';').Select(x => x.Trim().ToUpperInvariant()).ToList();
            int updated = 0;
            foreach (var line in lines.Skip(1)) {
                var cells = line.Split(';');
                var kv = texts.FirstOrDefault(x => x.Key.nameKey == cells[0]);
                if (kv.Key == null) continue;
                for (int i = 1; i < cells.Length && i < head.Count; i++)
                    if (Langs.Contains(head[i])) kv.Key.Set(head[i], cells[i].Replace("\\n", "\n"));
                _store.Stamp(kv.Key);
                string own = kv.Key.Get(p.language);
                if (own != null) kv.Value(own);
                updated++;
            }
            Touch(p);
            return Store.Json(new Dictionary<string, int> { { "updated", updated } });
        }
    }
}
