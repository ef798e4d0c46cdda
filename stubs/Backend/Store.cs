// Replacement for the M3P backend: the in-memory store (users, tokens, players, manuals, media, mails), seeded from seed/seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;

namespace Backend {
    public class Store {
        public static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions {
            IncludeFields = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };
        public static readonly JsonSerializerOptions JsonIn = new JsonSerializerOptions {
            IncludeFields = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString
        };
        static readonly JsonSerializerOptions SeedJson = new JsonSerializerOptions {
            IncludeFields = true, PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip
        };

        public readonly List<Organisation> Organisations = new List<Organisation>();
        public readonly List<User> Users = new List<User>();
        public readonly Dictionary<string, User> Tokens = new Dictionary<string, User>();
        public readonly List<Player> Players = new List<Player>();
        public readonly List<Manuel> Manuels = new List<Manuel>();
        public readonly Dictionary<string, Media> Medias = new Dictionary<string, Media>();
        public readonly List<Mail> Mails = new List<Mail>();
        int _nextId = 1;
        readonly Random _random = new Random();

        public static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public int NextId() { return _nextId++; }

        public T Stamp<T>(T e) where T : Entity {
            if (e.id == 0) e.id = NextId();
            if (e.created == 0) e.created = Now;
            e.lastUpdated = Now;
            return e;
        }

        public LangText NewLang(string key, string lang, string text) {
            var l = Stamp(new LangText());
            l.nameKey = key;
            l.Set(lang, text);
            return l;
        }

        public string NewPubCode() {
            // 9 digits: the players list takes 9 characters and pastes them as a number
            const string chars = "0123456789";
            string code;
            do {
                code = new string(Enumerable.Range(0, 9).Select(i => chars[i == 0 ? 1 + _random.Next(9) : _random.Next(chars.Length)]).ToArray());
            } while (Players.Concat<Project>(Manuels).Any(p => p.publication != null && p.publication.pubCode == code));
            return code;
        }

        public static IResult Json(object o) {
            return Results.Text(JsonSerializer.Serialize(o, o.GetType(), JsonOut), "application/json; charset=utf-8");
        }

        public Project FindProject(int id) {
            return (Project)Players.FirstOrDefault(p => p.id == id) ?? Manuels.FirstOrDefault(m => m.id == id);
        }

        public Player FindPlayer(string id) {
            int n;
            return int.TryParse(id, out n) ? Players.FirstOrDefault(p => p.id == n) : null;
        }

        public Manuel FindManuel(string id) {
            int n;
            return int.TryParse(id, out n) ? Manuels.FirstOrDefault(p => p.id == n) : null;
        }

        public Sequence FindSequence(string id, out Player owner) {
            owner = null;
            int n;
            if (!int.TryParse(id, out n)) return null;
            foreach (var p in Players) {
                var s = p.sequences.FirstOrDefault(x => x.id == n);
                if (s != null) { owner = p; return s; }
            }
            return null;
        }

        public Step FindStep(string id, out Sequence sequence, out Player owner) {
            sequence = null; owner = null;
            int n;
            if (!int.TryParse(id, out n)) return null;
            foreach (var p in Players)
                foreach (var s in p.sequences) {
                    var st = s.steps.FirstOrDefault(x => x.id == n);
                    if (st != null) { sequence = s; owner = p; return st; }
                }
            return null;
        }

        public Attachment AddMedia(string name, string contentType, byte[] data) {
            var a = Stamp(new Attachment());
            a.name = name;
            a.contentType = contentType;
            a.storageId = Guid.NewGuid().ToString("N");
            Medias[a.storageId] = new Media { info = a, data = data };
            return a;
        }

        // Deep copy through JSON (used by the duplicates), new ids are given by the caller.
        public static T Clone<T>(T o) {
            return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(o, JsonIn), JsonIn);
        }

        // --- seed ---

        public class SeedFile {
            public List<SeedOrganisation> organisations = new List<SeedOrganisation>();
            public List<SeedUser> users = new List<SeedUser>();
            public List<SeedPlayer> players = new List<SeedPlayer>();
            public List<SeedDocument> documents = new List<SeedDocument>();
        }
        public class SeedOrganisation {
            public string key, name, label, address1, city, country, zipCode, provisioningType;
            public bool canUseEditorFatClient;
            public int playerMaxAllowed = -1;
        }
        public class SeedUser {
            public string login, email, password, firstname, lastname, languageCode, organisation;
        }
        public class SeedPlayer {
            public string name, description, language, owner, defaultStateFile, thumbnailFile, document, pubCode;
            public bool refSample, sample;
            public List<SeedSequence> sequences = new List<SeedSequence>();
        }
        public class SeedSequence {
            public string name, description;
            public List<SeedStep> steps = new List<SeedStep>();
        }
        public class SeedStep {
            public string name, description, cameraFile, scene3DFile;
            public List<string> annotations = new List<string>();
        }
        public class SeedDocument {
            public string id, name, glb, assembly, thumbnail;
            public Dictionary<string, string> definitions;   // the converted definitions (sd, md, hd) when not all from glb
        }

        public SeedFile Load(string dataDir) {
            var seed = JsonSerializer.Deserialize<SeedFile>(File.ReadAllText(Path.Combine(dataDir, "seed.json")), SeedJson);
            Func<string, string> text = f => string.IsNullOrEmpty(f) ? null : File.ReadAllText(Path.Combine(dataDir, f)).Trim();
            var orgByKey = new Dictionary<string, Organisation>();
            foreach (var so in seed.organisations) {
                var o = Stamp(new Organisation {
                    name = so.name, label = so.label ?? so.name, address1 = so.address1, city = so.city, country = so.country, zipCode = so.zipCode,
                    canUseEditorFatClient = so.canUseEditorFatClient, playerMaxAllowed = so.playerMaxAllowed
                });
                o.provisioning = Stamp(new Provisioning { provisioningType = so.provisioningType ?? "FREE" });
                o.externalId = so.key;
                Organisations.Add(o);
                orgByKey[so.key ?? so.name] = o;
            }
            foreach (var su in seed.users) {
                var o = orgByKey[su.organisation];
                Users.Add(Stamp(new User {
                    login = su.login, email = su.email ?? su.login, password = su.password, firstname = su.firstname, lastname = su.lastname,
                    languageCode = su.languageCode ?? "FR", organisation = o, provisioning = o.provisioning
                }));
            }
            foreach (var sp in seed.players) {
                var owner = Users.First(u => u.login == sp.owner);
                var p = NewPlayer(owner, sp.name, sp.document);
                p.language = sp.language ?? "FR";
                p.description = sp.description;
                p.descriptionLang = NewLang("PDesc" + p.id, p.language, sp.description);
                p.refSample = sp.refSample;
                p.sample = sp.sample;
                p.defaultState = text(sp.defaultStateFile) ?? "";
                if (!string.IsNullOrEmpty(sp.thumbnailFile))
                    p.thumbnail = AddMedia(Path.GetFileName(sp.thumbnailFile), "image/png", File.ReadAllBytes(Path.Combine(dataDir, sp.thumbnailFile)));
                foreach (var ss in sp.sequences) {
                    var s = NewSequence(p, ss.name, ss.description, false);
                    foreach (var st in ss.steps) {
                        var step = NewStep(s, p.language);
                        step.name = st.name;
                        step.nameLang.Set(p.language, st.name);
                        step.description = st.description;
                        step.descriptionLang = NewLang("TDesc" + step.id, p.language, st.description);
                        step.Camera = text(st.cameraFile);
                        step.Scene3D = text(st.scene3DFile);
                        foreach (var a in st.annotations) step.annotations.Add(NewAnnotation(a, p.language));
                    }
                }
                if (!string.IsNullOrEmpty(sp.pubCode)) {
                    p.publication = Stamp(new Publication { pubCode = sp.pubCode, version = "1", timeout = "", enabled = true });
                    p.published = true;
                }
                Players.Add(p);
            }
            return seed;
        }

        public Player NewPlayer(User owner, string name, string documentId) {
            var p = Stamp(new Player());
            p.name = name ?? "";
            p.nameLang = NewLang("PTex" + p.id, p.language, p.name);
            p.documentId = documentId;
            p.lastUpdatedDocumentId = Now;
            p.ownerId = owner.id.ToString();
            p.createdBy = (owner.firstname + " " + owner.lastname).Trim();
            p.ownerFullname = p.createdBy;
            p.organisationId = owner.organisation.id;
            return p;
        }

        // A new sequence holds one blank step, as the project expects (My3DplayerManager.AddNewSequenceCallback names steps[0]).
        public Sequence NewSequence(Player p, string name, string description, bool withFirstStep) {
            var s = Stamp(new Sequence());
            s.name = name ?? "";
            s.nameLang = NewLang("STex" + s.id, p.language, s.name);
            s.description = description ?? "";
            s.descriptionLang = NewLang("SDesc" + s.id, p.language, s.description);
            s.order_id = p.sequences.Count == 0 ? 0 : p.sequences.Max(x => x.order_id) + 1;
            p.sequences.Add(s);
            if (withFirstStep) NewStep(s, p.language);
            return s;
        }

        public Step NewStep(Sequence s, string lang) {
            var st = Stamp(new Step());
            st.name = "";
            st.nameLang = NewLang("TName" + st.id, lang, "");
            st.Id = s.steps.Count + 1;
            s.steps.Add(st);
            return st;
        }

        public Annotation NewAnnotation(string text, string lang) {
            var a = Stamp(new Annotation());
            a.name = text;
            a.nameLang = NewLang("EAnn" + a.id, lang, text);
            return a;
        }

        // Gives fresh ids (and language keys) to a copied sequence and everything in it.
        public void Renew(Sequence s) {
            s.id = 0; s.created = 0; Stamp(s);
            RenewLang(s.nameLang, "STex" + s.id); RenewLang(s.descriptionLang, "SDesc" + s.id);
            foreach (var st in s.steps) {
                st.id = 0; st.created = 0; Stamp(st);
                RenewLang(st.nameLang, "TName" + st.id); RenewLang(st.descriptionLang, "TDesc" + st.id);
                foreach (var a in st.annotations) { a.id = 0; a.created = 0; Stamp(a); RenewLang(a.nameLang, "EAnn" + a.id); }
            }
        }

        public void RenewLang(LangText l, string key) {
            if (l == null) return;
            l.id = 0; l.created = 0; Stamp(l);
            l.nameKey = key;
        }
    }
}
