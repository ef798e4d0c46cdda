// Replacement for the M3P backend: auth, profile, organisation, players, manuals, sequences, steps and annotations under /api/ (EditorConfigConst.M3PURL).
// Every route but POST /api/auth needs "authorization: Bearer <token>" (401 otherwise). Test hooks: PUT /api/organisation/rights, GET /api/test/mails.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend {
    public static partial class M3pApi {
        static Store _store;

        static User CurrentUser(HttpContext c) { return (User)c.Items["user"]; }

        static async Task<string> Body(HttpContext c) {
            using (var r = new StreamReader(c.Request.Body, Encoding.UTF8)) return await r.ReadToEndAsync();
        }

        static T Parse<T>(string body) where T : class {
            try { return string.IsNullOrWhiteSpace(body) ? null : JsonSerializer.Deserialize<T>(body, Store.JsonIn); } catch (JsonException) { return null; }
        }

        // A JSON string body ("\"EN\"") or the raw text.
        static string Unquote(string body) {
            body = (body ?? "").Trim();
            if (body.Length >= 2 && body[0] == '"' && body[body.Length - 1] == '"') {
                try { return JsonSerializer.Deserialize<string>(body); } catch (JsonException) { return body.Substring(1, body.Length - 2); }
            }
            return body;
        }

        static IResult NotFound(string what) { return Results.Text(what + " not found", "text/plain", statusCode: 404); }

        static bool Mine(HttpContext c, Project p) { return p != null && p.organisationId == CurrentUser(c).organisation.id; }

        static Player MyPlayer(HttpContext c, string id) { var p = _store.FindPlayer(id); return Mine(c, p) ? p : null; }
        static Manuel MyManuel(HttpContext c, string id) { var m = _store.FindManuel(id); return Mine(c, m) ? m : null; }

        static void Touch(Project p) { p.lastUpdated = Store.Now; }

        static void SetName(Project p, string name) {
            if (name == null) return;
            p.name = name;
            if (p.nameLang == null) p.nameLang = _store.NewLang((p is Manuel ? "MName" : "PTex") + p.id, p.language, name); else p.nameLang.Set(p.language, name);
        }

        static void SetDescription(Project p, string d) {
            if (d == null) return;
            p.description = d;
            if (p.descriptionLang == null) p.descriptionLang = _store.NewLang((p is Manuel ? "MDesc" : "PDesc") + p.id, p.language, d); else p.descriptionLang.Set(p.language, d);
        }

        static Attachment Thumb(Attachment a) { return a == null || string.IsNullOrEmpty(a.storageId) ? null : a; }

        public static void Map(WebApplication app, Store store) {
            _store = store;
            // One request at a time: the store is plain lists.
            app.Use(async (c, next) => {
                var path = c.Request.Path;
                if (!path.StartsWithSegments("/api")) { await next(c); return; }
                await Gate.WaitAsync();
                try {
                    if (!path.Equals("/api/auth", StringComparison.OrdinalIgnoreCase)) {
                        string auth = c.Request.Headers["authorization"].ToString();
                        User u = null;
                        if (auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) _store.Tokens.TryGetValue(auth.Substring(7).Trim(), out u);
                        if (u == null) {
                            c.Response.StatusCode = 401;
                            await c.Response.WriteAsync("Unauthorized");
                            return;
                        }
                        c.Items["user"] = u;
                    }
                    await next(c);
                } finally { Gate.Release(); }
            });
            var api = app.MapGroup("/api");
            MapAuth(api);
            MapPlayers(api);
            MapManuels(api);
            MapSequences(api);
            MapPublications(api);
            MapMedia(api);
        }

        static readonly System.Threading.SemaphoreSlim Gate = new System.Threading.SemaphoreSlim(1, 1);

        static void MapAuth(RouteGroupBuilder api) {
            api.MapPost("/auth", async (HttpContext c) => {
                var cred = Parse<Dictionary<string, string>>(await Body(c));
                string email = cred != null && cred.ContainsKey("email") ? cred["email"] : null;
                string pwd = cred != null && cred.ContainsKey("pwd") ? cred["pwd"] : null;
                var u = _store.Users.FirstOrDefault(x => email != null && (string.Equals(x.login, email, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(x.email, email, StringComparison.OrdinalIgnoreCase)));
                if (u == null || u.password != pwd) return Results.Text("Bad credentials", "text/plain", statusCode: 401);
                string token = Guid.NewGuid().ToString("N");
                _store.Tokens[token] = u;
                return Results.Text(token, "text/plain");
            });
            api.MapGet("/profile/{login}", (HttpContext c, string login) => {
                var me = CurrentUser(c);
                var u = _store.Users.FirstOrDefault(x => string.Equals(x.login, login, StringComparison.OrdinalIgnoreCase) || string.Equals(x.email, login, StringComparison.OrdinalIgnoreCase));
                if (u == null || u.organisation.id != me.organisation.id) return NotFound("user");
                return Store.Json(u);
            });
            api.MapPut("/organisation/loadingImage", async (HttpContext c) => {
                var org = CurrentUser(c).organisation;
                var a = Parse<Attachment>(await Body(c));
                if (a == null) return Results.BadRequest();
                org.image = Thumb(a);
                _store.Stamp(org);
                return Store.Json(org);
            });
            api.MapPost("/organisation/resetLoadingImage", (HttpContext c) => {
                var org = CurrentUser(c).organisation;
                org.image = null;
                _store.Stamp(org);
                return Store.Json(org);
            });
            // Test hook: what the organisation has paid for. Body: {provisioningType, canUseEditorFatClient, playerMaxAllowed, canDeleteAnotherPlayer} (each optional).
            api.MapPut("/organisation/rights", async (HttpContext c) => {
                var org = CurrentUser(c).organisation;
                using (var doc = JsonDocument.Parse(await Body(c))) {
                    var r = doc.RootElement;
                    JsonElement e;
                    if (r.TryGetProperty("provisioningType", out e)) org.provisioning.provisioningType = e.GetString();
                    if (r.TryGetProperty("canUseEditorFatClient", out e)) org.canUseEditorFatClient = e.GetBoolean();
                    if (r.TryGetProperty("playerMaxAllowed", out e)) org.playerMaxAllowed = e.GetInt32();
                    if (r.TryGetProperty("canDeleteAnotherPlayer", out e)) org.canDeleteAnotherPlayer = e.GetBoolean();
                }
                return Store.Json(RightsOf(CurrentUser(c)));
            });
            api.MapGet("/players/playerRights", (HttpContext c) => Store.Json(RightsOf(CurrentUser(c))));
            api.MapGet("/test/mails", () => Store.Json(_store.Mails));
        }

        static Rights RightsOf(User u) {
            var org = u.organisation;
            var mine = _store.Players.Where(p => p.organisationId == org.id && !p.refSample).ToList();
            var r = new Rights {
                id = org.id, created = org.created, lastUpdated = org.lastUpdated,
                playerNbCreated = mine.Count(p => !p.IsViewer),
                viewerNbCreated = mine.Count(p => p.IsViewer && !p.sample),
                viewerSampleNbCreated = mine.Count(p => p.IsViewer && p.sample),
                canUseEditorFatClient = org.canUseEditorFatClient,
                canDeleteAnotherPlayer = org.canDeleteAnotherPlayer,
                playerMaxAllowed = org.playerMaxAllowed
            };
            r.canCreateAnotherPlayer = org.playerMaxAllowed < 0 || mine.Count < org.playerMaxAllowed;
            return r;
        }

        // --- players ---

        static IEnumerable<Player> OrgPlayers(User u) { return _store.Players.Where(p => p.organisationId == u.organisation.id); }
        static IEnumerable<Manuel> OrgManuels(User u) { return _store.Manuels.Where(p => p.organisationId == u.organisation.id); }

        static IResult Page<T>(IEnumerable<T> items, HttpRequest q, Action<PlayersPage, List<T>> put) {
            int limit = int.TryParse(q.Query["limit"], out limit) && limit > 0 ? limit : 10;
            int page = int.TryParse(q.Query["page"], out page) && page > 0 ? page : 1;
            var all = items.ToList();
            var result = new PlayersPage { maxItems = all.Count };
            put(result, all.Skip((page - 1) * limit).Take(limit).ToList());
            return Store.Json(result);
        }

        static void MapPlayers(RouteGroupBuilder api) {
            api.MapGet("/players/", (HttpContext c) => {
                var u = CurrentUser(c);
                var r = new PlayersPage { players = OrgPlayers(u).ToList(), manuels = OrgManuels(u).ToList() };
                r.maxItems = r.players.Count;
                return Store.Json(r);
            });
            api.MapGet("/players/sample", () => Store.Json(_store.Players.Where(p => p.refSample).ToList()));
            api.MapGet("/players/page", (HttpContext c) => {
                var q = c.Request.Query;
                var u = CurrentUser(c);
                IEnumerable<Player> list = OrgPlayers(u).Where(p => p.ownerId == u.id.ToString());
                string filter = ((string)q["filter"] ?? "ALL").ToUpperInvariant();
                if (filter.StartsWith("PLAYER")) list = list.Where(p => !p.IsViewer);
                else if (filter.StartsWith("VIEWER")) list = list.Where(p => p.IsViewer);
                else if (filter.StartsWith("SAMPLE")) list = list.Where(p => p.sample);
                string contains = q["contains"];
                if (!string.IsNullOrEmpty(contains)) list = list.Where(p => (p.name ?? "").IndexOf(contains, StringComparison.OrdinalIgnoreCase) >= 0);
                bool published;
                if (bool.TryParse(q["published"], out published)) list = list.Where(p => p.published == published);
                string sortBy = q["sortBy"];
                bool desc = string.Equals(q["order"], "DESC", StringComparison.OrdinalIgnoreCase);
                Func<Player, object> key = p => p.lastUpdated;
                if (sortBy == "name") key = p => (p.name ?? "").ToLowerInvariant();
                else if (sortBy == "created") key = p => p.created;
                if (!string.IsNullOrEmpty(sortBy)) list = desc ? list.OrderByDescending(key).ThenByDescending(p => p.id) : list.OrderBy(key).ThenBy(p => p.id);   // same dates: in order of creation
                return Page(list, c.Request, (r, l) => r.players = l);
            });
            api.MapGet("/players/manuals/page", (HttpContext c) => Page(OrgManuels(CurrentUser(c)).Where(m => m.ownerId == CurrentUser(c).id.ToString()), c.Request, (r, l) => r.manuels = l));
            api.MapGet("/players/coworkers/page", (HttpContext c) => Page(OrgPlayers(CurrentUser(c)).Where(p => p.ownerId != CurrentUser(c).id.ToString()), c.Request, (r, l) => r.players = l));
            api.MapGet("/players/coworkers/manuals/page", (HttpContext c) => Page(OrgManuels(CurrentUser(c)).Where(m => m.ownerId != CurrentUser(c).id.ToString()), c.Request, (r, l) => r.manuels = l));
            api.MapGet("/players/{id:int}", (HttpContext c, string id) => { var p = _store.FindPlayer(id); return p == null ? NotFound("player") : Store.Json(p); });
            api.MapGet("/players/{id:int}/info", (HttpContext c, string id) => { var p = _store.FindPlayer(id); return p == null ? NotFound("player") : Store.Json(p); });
            api.MapPost("/players/", async (HttpContext c) => {
                var body = Parse<Player>(await Body(c));
                if (body == null) return Results.BadRequest();
                var p = _store.NewPlayer(CurrentUser(c), body.name, body.documentId);
                p.language = body.language ?? "FR";
                SetDescription(p, body.description ?? "");
                p.thumbnail = Thumb(body.thumbnail);
                p.defaultState = body.defaultState ?? "";
                p.associatedModels = body.associatedModels ?? "";
                _store.Players.Add(p);
                return Store.Json(p);
            });
            api.MapPost("/players/simple", async (HttpContext c) => {
                var body = Parse<Dictionary<string, string>>(await Body(c));
                if (body == null) return Results.BadRequest();
                string doc, name;
                body.TryGetValue("datakitID", out doc);
                body.TryGetValue("playername", out name);
                var p = _store.NewPlayer(CurrentUser(c), name, doc);
                _store.Players.Add(p);
                return Store.Json(p);
            });
            api.MapPut("/players/", async (HttpContext c) => {
                var body = Parse<Player>(await Body(c));
                var p = body == null ? null : MyPlayer(c, body.id.ToString());
                if (p == null) return NotFound("player");
                UpdatePlayer(p, body);
                return Store.Json(p);
            });
            api.MapPost("/players/{id:int}/duplicate/", (HttpContext c, string id) => Duplicate(c, id, null));
            api.MapPost("/players/{id:int}/duplicate/tittlesuffix/{suffix}", (HttpContext c, string id, string suffix) => Duplicate(c, id, suffix));
            api.MapPost("/players/{id:int}/Updated", (HttpContext c, string id) => {
                var p = MyPlayer(c, id);
                if (p == null) return NotFound("player");
                Touch(p);
                return Store.Json(p);
            });
            api.MapDelete("/players/{id:int}", (HttpContext c, string id) => {
                var p = MyPlayer(c, id);
                if (p == null) return NotFound("player");
                var u = CurrentUser(c);
                if (p.ownerId != u.id.ToString() && !u.organisation.canDeleteAnotherPlayer)
                    return Results.Text("This organisation can't delete another user's player", "text/plain", statusCode: 500);
                _store.Players.Remove(p);
                return Results.Ok();
            });
            api.MapPut("/players/{id:int}/playerlanguage", async (HttpContext c, string id) => {
                var p = MyPlayer(c, id);
                if (p == null) return NotFound("player");
                p.language = Unquote(await Body(c)).ToUpperInvariant();
                if (p.nameLang != null) p.name = p.nameLang.Get(p.language) ?? p.name;
                if (p.descriptionLang != null) p.description = p.descriptionLang.Get(p.language) ?? p.description;
                Touch(p);
                return Store.Json(p);
            });
            api.MapGet("/players/{id:int}/defaultstate", (HttpContext c, string id) => {
                var p = _store.FindPlayer(id);
                return p == null ? NotFound("player") : Results.Text(p.defaultState ?? "", "text/plain; charset=utf-8");
            });
            api.MapPost("/players/{id:int}/defaultstate", async (HttpContext c, string id) => {
                var p = MyPlayer(c, id);
                if (p == null) return NotFound("player");
                string xml = Unquote(await Body(c));
                if (!string.IsNullOrEmpty(xml)) p.defaultState = xml;
                Touch(p);
                return Store.Json(p);
            });
            api.MapPost("/players/{id:int}/associatedModels", async (HttpContext c, string id) => {
                var p = MyPlayer(c, id);
                if (p == null) return NotFound("player");
                p.associatedModels = Unquote(await Body(c));
                Touch(p);
                return Store.Json(p);
            });
            api.MapGet("/players/{id:int}/sequencelist", (HttpContext c, string id) => {
                var p = _store.FindPlayer(id);
                return p == null ? NotFound("player") : Results.Text(SceneXml.PlayerSequences(p, BaseUrl(c)), "text/xml; charset=utf-8");
            });
        }

        static string BaseUrl(HttpContext c) { return c.Request.Scheme + "://" + c.Request.Host + "/api/"; }

        static void UpdatePlayer(Player p, Player body) {
            if (body.language != null) p.language = body.language;
            SetName(p, body.name);
            SetDescription(p, body.description);
            if (body.nameLang != null && body.nameLang.nameKey != null) p.nameLang = body.nameLang;
            if (body.descriptionLang != null && body.descriptionLang.nameKey != null) p.descriptionLang = body.descriptionLang;
            if (Thumb(body.thumbnail) != null) p.thumbnail = body.thumbnail;
            if (body.associatedModels != null) p.associatedModels = body.associatedModels;
            if (!string.IsNullOrEmpty(body.defaultState)) p.defaultState = body.defaultState;
            if (body.interfazz != null) p.interfazz = body.interfazz;
            if (body.state != null) p.state = body.state;
            if (!string.IsNullOrEmpty(body.documentId) && body.documentId != p.documentId) {
                p.documentId = body.documentId;
                p.lastUpdatedDocumentId = Store.Now;
            }
            if (body.sequences != null)
                foreach (var bs in body.sequences) {
                    var s = p.sequences.FirstOrDefault(x => x.id == bs.id);
                    if (s != null) UpdateSequenceHeader(s, bs, p.language);
                }
            Touch(p);
        }

        static IResult Duplicate(HttpContext c, string id, string suffix) {
            var src = _store.FindPlayer(id);
            if (src == null || !(Mine(c, src) || src.refSample)) return NotFound("player");
            var u = CurrentUser(c);
            var p = Store.Clone(src);
            p.id = 0; p.created = 0;
            _store.Stamp(p);
            p.name = (src.name ?? "") + (string.IsNullOrEmpty(suffix) ? "" : suffix);
            _store.RenewLang(p.nameLang, "PTex" + p.id);
            if (p.nameLang != null) p.nameLang.Set(p.language, p.name);
            _store.RenewLang(p.descriptionLang, "PDesc" + p.id);
            p.ownerId = u.id.ToString();
            p.createdBy = p.ownerFullname = (u.firstname + " " + u.lastname).Trim();
            p.organisationId = u.organisation.id;
            p.publication = null;
            p.published = false;
            p.sample = src.refSample || src.sample;
            p.refSample = false;
            foreach (var s in p.sequences) _store.Renew(s);
            _store.Players.Add(p);
            return Store.Json(p);
        }

        // --- manuals ---

        static void MapManuels(RouteGroupBuilder api) {
            api.MapPost("/manuels/", async (HttpContext c) => {
                var body = Parse<Manuel>(await Body(c));
                if (body == null) return Results.BadRequest();
                var u = CurrentUser(c);
                var m = _store.Stamp(new Manuel());
                m.language = body.language ?? "FR";
                SetName(m, body.name ?? "");
                SetDescription(m, body.description ?? "");
                m.ownerId = u.id.ToString();
                m.createdBy = (u.firstname + " " + u.lastname).Trim();
                m.organisationId = u.organisation.id;
                m.thumbnail = Thumb(body.thumbnail);
                _store.Manuels.Add(m);
                return Store.Json(m);
            });
            api.MapGet("/manuels/{id:int}", (HttpContext c, string id) => { var m = _store.FindManuel(id); return m == null ? NotFound("manual") : Store.Json(m); });
            api.MapGet("/manuels/{id:int}/info", (HttpContext c, string id) => { var m = _store.FindManuel(id); return m == null ? NotFound("manual") : Store.Json(m); });
            api.MapPut("/manuels/{id:int}/update", async (HttpContext c, string id) => {
                var m = MyManuel(c, id);
                var body = Parse<Manuel>(await Body(c));
                if (m == null || body == null) return NotFound("manual");
                if (body.language != null) m.language = body.language;
                SetName(m, body.name);
                SetDescription(m, body.description);
                if (Thumb(body.thumbnail) != null) m.thumbnail = body.thumbnail;
                if (body.sequencesContainer != null)
                    foreach (var bc in body.sequencesContainer) {
                        var sc = m.sequencesContainer.FirstOrDefault(x => x.id == bc.id);
                        if (sc == null) continue;
                        sc.order_id = bc.order_id;
                        if (bc.name != null) sc.name = bc.name;
                        if (bc.description != null) sc.description = bc.description;
                        if (Thumb(bc.thumbnail) != null) sc.thumbnail = bc.thumbnail;
                        _store.Stamp(sc);
                    }
                Touch(m);
                return Store.Json(m);
            });
            api.MapPut("/manuels/{id:int}/update/language", async (HttpContext c, string id) => {
                var m = MyManuel(c, id);
                if (m == null) return NotFound("manual");
                m.language = Unquote(await Body(c)).ToUpperInvariant();
                if (m.nameLang != null) m.name = m.nameLang.Get(m.language) ?? m.name;
                Touch(m);
                return Store.Json(m);
            });
            Func<HttpContext, string, string, IResult> dup = (c, id, suffix) => {
                var src = MyManuel(c, id);
                if (src == null) return NotFound("manual");
                var m = Store.Clone(src);
                m.id = 0; m.created = 0;
                _store.Stamp(m);
                m.name = (src.name ?? "") + (suffix ?? "");
                _store.RenewLang(m.nameLang, "MName" + m.id);
                if (m.nameLang != null) m.nameLang.Set(m.language, m.name);
                _store.RenewLang(m.descriptionLang, "MDesc" + m.id);
                m.ownerId = CurrentUser(c).id.ToString();
                m.organisationId = src.organisationId;
                m.publication = null;
                m.published = false;
                foreach (var sc in m.sequencesContainer) { sc.id = 0; sc.created = 0; _store.Stamp(sc); }
                _store.Manuels.Add(m);
                return Store.Json(m);
            };
            api.MapPost("/manuels/{id:int}/duplicate/", (HttpContext c, string id) => dup(c, id, null));
            api.MapPost("/manuels/{id:int}/duplicate/{suffix}", (HttpContext c, string id, string suffix) => dup(c, id, suffix));
            api.MapDelete("/manuels/{id:int}", (HttpContext c, string id) => {
                var m = MyManuel(c, id);
                if (m == null) return NotFound("manual");
                _store.Manuels.Remove(m);
                return Results.Ok();
            });
            api.MapPost("/manuels/{id:int}/sequence/{seq}", (HttpContext c, string id, string seq) => {
                var m = MyManuel(c, id);
                Player owner;
                var s = _store.FindSequence(seq, out owner);
                if (m == null || s == null) return NotFound("manual or sequence");
                var sc = _store.Stamp(new SequenceContainer {
                    name = s.name, description = s.description, sequence_id = s.id.ToString(), thumbnail = s.thumbnail,
                    order_id = m.sequencesContainer.Count
                });
                m.sequencesContainer.Add(sc);
                Touch(m);
                return Store.Json(sc);
            });
            api.MapDelete("/manuels/{id:int}/sequence/{seq}", (HttpContext c, string id, string seq) => {
                var m = MyManuel(c, id);
                var sc = m?.sequencesContainer.FirstOrDefault(x => x.id.ToString() == seq) ?? m?.sequencesContainer.FirstOrDefault(x => x.sequence_id == seq);
                if (sc == null) return NotFound("sequence container");
                m.sequencesContainer.Remove(sc);
                int i = 0;
                foreach (var x in m.sequencesContainer.OrderBy(x => x.order_id)) x.order_id = i++;
                Touch(m);
                return Results.Ok();
            });
            api.MapGet("/manuels/{id:int}/sequencelist", (HttpContext c, string id) => {
                var m = _store.FindManuel(id);
                return m == null ? NotFound("manual") : Results.Text(SceneXml.ManuelSequences(m, _store, BaseUrl(c)), "text/xml; charset=utf-8");
            });
        }

        // --- sequences, steps, annotations ---

        static void UpdateSequenceHeader(Sequence s, Sequence b, string lang) {
            if (b.name != null) { s.name = b.name; s.nameLang?.Set(lang, b.name); }
            if (b.description != null) { s.description = b.description; s.descriptionLang?.Set(lang, b.description); }
            if (b.DefaultState != null) s.DefaultState = b.DefaultState;
            s.order_id = b.order_id;
            if (Thumb(b.thumbnail) != null) s.thumbnail = b.thumbnail;
            _store.Stamp(s);
        }

        static void MapSequences(RouteGroupBuilder api) {
            api.MapPost("/players/{id:int}/sequences", async (HttpContext c, string id) => {
                var p = MyPlayer(c, id);
                var body = Parse<Sequence>(await Body(c));
                if (p == null) return NotFound("player");
                var s = _store.NewSequence(p, body?.name, body?.description, true);
                s.thumbnail = Thumb(body?.thumbnail);
                Touch(p);
                return Store.Json(s);
            });
            api.MapGet("/players/{id:int}/sequences/{seq:int}", (HttpContext c, string id, int seq) => {
                var s = _store.FindPlayer(id)?.sequences.FirstOrDefault(x => x.id == seq);
                return s == null ? NotFound("sequence") : Store.Json(s);
            });
            api.MapPut("/players/{id:int}/sequences/{seq:int}", async (HttpContext c, string id, int seq) => {
                var p = MyPlayer(c, id);
                var s = p?.sequences.FirstOrDefault(x => x.id == seq);
                var body = Parse<Sequence>(await Body(c));
                if (s == null || body == null) return NotFound("sequence");
                UpdateSequenceHeader(s, body, p.language);
                if (body.steps != null)
                    foreach (var bs in body.steps) {
                        var st = s.steps.FirstOrDefault(x => x.id == bs.id);
                        if (st == null) continue;
                        if (bs.name != null) { st.name = bs.name; if (st.nameLang == null) st.nameLang = _store.NewLang("TName" + st.id, p.language, bs.name); else st.nameLang.Set(p.language, bs.name); }
                        if (bs.description != null) { st.description = bs.description; if (st.descriptionLang == null) st.descriptionLang = _store.NewLang("TDesc" + st.id, p.language, bs.description); else st.descriptionLang.Set(p.language, bs.description); }
                        if (bs.complementaryInformation != null) st.complementaryInformation = bs.complementaryInformation;
                        st.Id = bs.Id;
                        if (bs.Camera != null) st.Camera = bs.Camera;
                        if (bs.Scene3D != null) st.Scene3D = bs.Scene3D;
                        if (bs.attachments != null) st.attachments = bs.attachments.Where(a => !string.IsNullOrEmpty(a.storageId)).ToList();
                        if (bs.annotations != null) {
                            // Annotations are made by POST .../annotation; the step keeps those it still lists, with their new texts.
                            var kept = new List<Annotation>();
                            foreach (var ba in bs.annotations) {
                                var a = st.annotations.FirstOrDefault(x => x.id == ba.id);
                                if (a == null) continue;
                                if (ba.name != null) { a.name = ba.name; a.nameLang?.Set(p.language, ba.name); }
                                if (ba.nameLang != null && ba.nameLang.nameKey != null) a.nameLang = ba.nameLang;
                                kept.Add(_store.Stamp(a));
                            }
                            st.annotations = kept;
                        }
                        _store.Stamp(st);
                    }
                s.steps = s.steps.OrderBy(x => x.Id).ToList();
                Touch(p);
                return Store.Json(s);
            });
            api.MapDelete("/players/{id:int}/sequences/{seq:int}", (HttpContext c, string id, int seq) => {
                var p = MyPlayer(c, id);
                var s = p?.sequences.FirstOrDefault(x => x.id == seq);
                if (s == null) return NotFound("sequence");
                p.sequences.Remove(s);
                foreach (var m in _store.Manuels) m.sequencesContainer.RemoveAll(sc => sc.sequence_id == s.id.ToString());
                Touch(p);
                return Results.Ok();
            });
            Func<HttpContext, string, int, string, IResult> dup = (c, id, seq, suffix) => {
                var p = MyPlayer(c, id);
                var src = p?.sequences.FirstOrDefault(x => x.id == seq);
                if (src == null) return NotFound("sequence");
                var s = Store.Clone(src);
                _store.Renew(s);
                s.name = (src.name ?? "") + (suffix ?? "");
                s.nameLang?.Set(p.language, s.name);
                s.order_id = p.sequences.Max(x => x.order_id) + 1;
                p.sequences.Add(s);
                Touch(p);
                return Store.Json(s);
            };
            api.MapPost("/players/{id:int}/sequences/{seq:int}/duplicate", (HttpContext c, string id, int seq) => dup(c, id, seq, null));
            api.MapPost("/players/{id:int}/sequences/{seq:int}/duplicate/{suffix}", (HttpContext c, string id, int seq, string suffix) => dup(c, id, seq, suffix));
            api.MapGet("/players/{id:int}/sequences/{seq:int}/steplist", (HttpContext c, string id, int seq) => {
                var p = _store.FindPlayer(id);
                var s = p?.sequences.FirstOrDefault(x => x.id == seq);
                return s == null ? NotFound("sequence") : Results.Text(SceneXml.Steps(p, s, BaseUrl(c)), "text/xml; charset=utf-8");
            });
            api.MapGet("/sequences/{seq:int}/steps", (HttpContext c, string seq) => {
                Player p;
                var s = _store.FindSequence(seq, out p);
                return s == null ? NotFound("sequence") : Store.Json(s.steps);
            });
            api.MapPost("/sequences/{seq:int}/steps/", (HttpContext c, string seq) => {
                Player p;
                var s = _store.FindSequence(seq, out p);
                if (s == null || !Mine(c, p)) return NotFound("sequence");
                var st = _store.NewStep(s, p.language);
                Touch(p);
                return Store.Json(st);
            });
            api.MapPost("/sequences/{seq:int}/steps/{step:int}/duplicate", (HttpContext c, string seq, int step) => {
                Player p;
                var s = _store.FindSequence(seq, out p);
                var src = s?.steps.FirstOrDefault(x => x.id == step);
                if (src == null || !Mine(c, p)) return NotFound("step");
                var wrap = Store.Clone(new Sequence { steps = new List<Step> { src } });
                _store.Renew(wrap);
                var st = wrap.steps[0];
                st.Id = s.steps.Count + 1;
                s.steps.Add(st);
                Touch(p);
                return Store.Json(st);
            });
            api.MapDelete("/sequences/{seq:int}/steps/{step:int}", (HttpContext c, string seq, int step) => {
                Player p;
                var s = _store.FindSequence(seq, out p);
                var st = s?.steps.FirstOrDefault(x => x.id == step);
                if (st == null || !Mine(c, p)) return NotFound("step");
                s.steps.Remove(st);
                int i = 1;
                foreach (var x in s.steps.OrderBy(x => x.Id)) x.Id = i++;
                Touch(p);
                return Results.Ok();
            });
            api.MapPost("/players/{id:int}/step/{step}/annotation", async (HttpContext c, string id, string step) => {
                Sequence s; Player p;
                var st = _store.FindStep(step, out s, out p);
                if (st == null || !Mine(c, p)) return NotFound("step");
                var a = _store.NewAnnotation(Unquote(await Body(c)), p.language);
                st.annotations.Add(a);
                Touch(p);
                return Store.Json(a);
            });
            api.MapGet("/players/{id:int}/step/{step}/annotations", (HttpContext c, string id, string step) => {
                Sequence s; Player p;
                var st = _store.FindStep(step, out s, out p);
                return st == null ? NotFound("step") : Store.Json(new Dictionary<string, object> { { "annotations", st.annotations } });
            });
            api.MapPut("/players/{id:int}/step/{step}/annotation/{a:int}", async (HttpContext c, string id, string step, int a) => {
                Sequence s; Player p;
                var st = _store.FindStep(step, out s, out p);
                var an = st?.annotations.FirstOrDefault(x => x.id == a);
                var body = Parse<Annotation>(await Body(c));
                if (an == null || body == null || !Mine(c, p)) return NotFound("annotation");
                if (body.name != null) { an.name = body.name; an.nameLang?.Set(p.language, body.name); }
                if (body.nameLang != null && body.nameLang.nameKey != null) an.nameLang = body.nameLang;
                _store.Stamp(an);
                Touch(p);
                return Store.Json(an);
            });
            api.MapDelete("/players/step/{step}/annotation/{a:int}", (HttpContext c, string step, int a) => {
                Sequence s; Player p;
                var st = _store.FindStep(step, out s, out p);
                var an = st?.annotations.FirstOrDefault(x => x.id == a);
                if (an == null || !Mine(c, p)) return NotFound("annotation");
                st.annotations.Remove(an);
                Touch(p);
                return Results.Ok();
            });
        }
    }
}
