// Replacement for the M3P backend: the stored records, shaped field for field as the project's ModelBackEnd* classes parse them.
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Backend {
    public class Entity {
        public int id;
        public long created;
        public long lastUpdated;
    }

    public class LangText : Entity {
        public string nameKey;
        public string fr;
        public string en;
        public string es;
        public string it;
        public string de;

        public string Get(string lang) {
            switch ((lang ?? "FR").ToUpperInvariant()) {
                case "EN": return en;
                case "ES": return es;
                case "IT": return it;
                case "DE": return de;
                default: return fr;
            }
        }

        public void Set(string lang, string value) {
            switch ((lang ?? "FR").ToUpperInvariant()) {
                case "EN": en = value; break;
                case "ES": es = value; break;
                case "IT": it = value; break;
                case "DE": de = value; break;
                default: fr = value; break;
            }
        }
    }

    public class Attachment : Entity {
        public string name;
        public string contentType;
        public string storageId;
    }

    public class Provisioning : Entity {
        public string provisioningType;
    }

    public class Organisation : Entity {
        public string address1;
        public string address2;
        public string city;
        public string country;
        public string externalId;
        public string label;
        public string name;
        public string zipCode;
        public Provisioning provisioning;
        public string provisioningProblem;
        public Attachment image;
        // What the organisation has paid for (not sent: GET players/playerRights computes the rights from it).
        [JsonIgnore] public bool canUseEditorFatClient;
        [JsonIgnore] public bool canDeleteAnotherPlayer = true;
        [JsonIgnore] public int playerMaxAllowed = -1;
    }

    public class User : Entity {
        public string login;
        public string firstname;
        public string lastname;
        public Attachment avatar;
        public string languageCode;
        public bool showWelcome;
        public string email;
        public Provisioning provisioning;
        public Organisation organisation;
        [JsonIgnore] public string password;
    }

    public class Rights : Entity {
        public int playerNbCreated;
        public int viewerNbCreated;
        public int viewerSampleNbCreated;
        public bool canUseEditorFatClient;
        public bool canCreateAnotherPlayer;
        public bool canDeleteAnotherPlayer;
        public int playerMaxAllowed;
    }

    public class Publication : Entity {
        public string pubCode;
        public string version;
        public string cryptedPassword;
        public string timeout;
        public bool enabled;
    }

    public class Annotation : Entity {
        public string name;
        public LangText nameLang;
    }

    public class Step : Entity {
        public string name;
        public LangText nameLang;
        public string description;
        public LangText descriptionLang;
        public string complementaryInformation;
        public int Id;
        public string Camera;
        public string Scene3D;
        public List<Attachment> attachments = new List<Attachment>();
        public List<Annotation> annotations = new List<Annotation>();
    }

    public class Sequence : Entity {
        public string DefaultState;
        public string name;
        public LangText nameLang;
        public string description;
        public LangText descriptionLang;
        public int order_id;
        public List<Step> steps = new List<Step>();
        public Attachment thumbnail;
    }

    public class Project : Entity {
        public string name;
        public LangText nameLang;
        public string description;
        public LangText descriptionLang;
        public Publication publication;
        public bool published;
        public string createdBy;
        public string ownerId;
        public string language = "FR";
        public string associatedModels = "";
        public Attachment thumbnail;
        [JsonIgnore] public int organisationId;
    }

    public class Player : Project {
        public string documentId;
        public long lastUpdatedDocumentId;
        public string state = "ENABLED";
        public string defaultState = "";
        public string ownerFullname;
        public string interfazz;
        public List<Sequence> sequences = new List<Sequence>();
        public bool sample;
        public bool refSample;
        [JsonIgnore] public bool IsViewer => string.IsNullOrEmpty(defaultState);
    }

    public class SequenceContainer : Entity {
        public string name;
        public string description;
        public int order_id;
        public string sequence_id;
        public Attachment thumbnail;
    }

    public class Manuel : Project {
        public List<SequenceContainer> sequencesContainer = new List<SequenceContainer>();
    }

    public class PlayersPage {
        public List<Player> players = new List<Player>();
        public int maxItems;
        public List<Manuel> manuels = new List<Manuel>();
    }

    public class PublicationConfig {
        public string access;
        public string delay;
        public bool expires;
        public string pwd;
    }

    // A mail the backend would have sent (POST publications/sendMail and sendMailV2), kept for GET api/test/mails.
    public class Mail {
        public string type;
        public string pubCode;
        public string recipients;
        public string language;
        public string pubUrl;
        public string title;
        public string text;
        public long sent;
    }

    public class Media {
        public Attachment info;
        public byte[] data;
    }
}
