/*
 * Holds the scene's interface settings and its list of markers, and reads both from XML by hand
 * with matching static ParseXml methods. ModelSceneMarker.ParseXml walks its children and hands
 * each MarkerText, MarkerTexture or MediaMarker element to that subclass's own ParseXml, which
 * reads until the reader is back on the element's end tag. Copy constructors give deep copies:
 * ModelSceneMarker calls CreateCopy on each element, and each subclass overrides it. After
 * loading, the markers are looked up by their m_markerName tag through the Check methods, or sent
 * to listeners through SendBroadcast.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using System.Text;

/// <summary>
/// Interface, style and loading-screen file names, each paired with a location string. The defaults
/// below hold for any element that the XML leaves out.
/// </summary>
[Serializable]
[XmlRootAttribute("Interface")]
public class ModelSceneInterface // interface used for the scene (eg ar, orbit...)
{
    [XmlElement("InterfaceFileName")] public string m_uiXmlFileName = "";
    [XmlElement("InterfaceLocalization")] public string m_interfaceLocalization = "streamingassets";

    [XmlElement("StyleFileName")] public string m_styleXmlFileName = string.Empty;
    [XmlElement("StyleLocalization")] public string m_styleLocalization = "streamingassets";

    [XmlElement("LoadingStyleFileName")]
    public string m_LoadingScreenXmlFileName = "LoadingScreen";

    [XmlElement("LoadingLocalization")]public string m_LoadingScreenLocalization = "resource";

    public ModelSceneInterface()
    {
    }
    public ModelSceneInterface(ModelSceneInterface toCopy)
    {
        m_uiXmlFileName = toCopy.m_uiXmlFileName;
        m_interfaceLocalization = toCopy.m_interfaceLocalization;

        m_styleXmlFileName = toCopy.m_styleXmlFileName;
        m_styleLocalization = toCopy.m_styleLocalization;

        m_LoadingScreenXmlFileName = toCopy.m_LoadingScreenXmlFileName;
        m_LoadingScreenLocalization = toCopy.m_LoadingScreenLocalization;
    }

    /// <summary>
    /// Serializes this object to an XML fragment string through XmlSerializer, so the element names
    /// come from the XmlElement attributes on the fields.
    /// </summary>
    public string GetXMLFrags()
    {
        MemoryStream memStream = new MemoryStream();
        XmlSerializer serializer = new XmlSerializer(typeof(ModelSceneInterface));
        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();

        // An empty prefix mapped to an empty namespace stops the serializer from adding its
        // default xmlns attributes to the root element.
        ns.Add("", "");

        XmlWriterSettings settings = new XmlWriterSettings();
        // No declaration is written, so the result can be placed inside a larger XML document.
        settings.OmitXmlDeclaration = true;
        settings.Encoding = Encoding.UTF8;

        XmlWriter xmlWriter = XmlWriter.Create(memStream, settings);

        serializer.Serialize(xmlWriter, this, ns);
        // The stream is rewound so the reader starts at the first serialized byte instead of the
        // end.
        memStream.Position = 0;

        string result;
        using (StreamReader sr = new StreamReader(memStream))
            result = sr.ReadToEnd();

        return result;
    }

    /// <summary>
    /// Expects the reader to sit on the Interface start element. Unknown child elements are only
    /// logged, and values that are missing keep their field defaults.
    /// </summary>
    public static ModelSceneInterface ParseXml(XmlReader reader)
    {
        ModelSceneInterface cSceneMarkerElement = new ModelSceneInterface();

        // The first loop reads past the start element until the depth changes, which moves the
        // reader onto the first child node.
        int baseDepth = reader.Depth;
        while (reader.Depth == baseDepth)
        {
            reader.Read();
        }

        // Runs while the reader is still inside the element. It stops once the reader climbs back
        // to baseDepth, which is the element's end tag.
        while (reader.Depth > baseDepth)
        {
            // Empty elements are skipped, so a self-closing value tag leaves the default in place.
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    case "InterfaceFileName":
                        cSceneMarkerElement.m_uiXmlFileName = ParseHelper.GetValueAsString(reader);
                        break;
                    case "InterfaceLocalization":
                        cSceneMarkerElement.m_interfaceLocalization = ParseHelper.GetValueAsString(reader);
                        break;
                    case "StyleFileName":
                        cSceneMarkerElement.m_styleXmlFileName = ParseHelper.GetValueAsString(reader);
                        break;
                    case "StyleLocalization":
                        cSceneMarkerElement.m_styleLocalization = ParseHelper.GetValueAsString(reader);
                        break;
                    case "LoadingStyleFileName":
                        cSceneMarkerElement.m_LoadingScreenXmlFileName = ParseHelper.GetValueAsString(reader);
                        break;
                    case "LoadingLocalization":
                        cSceneMarkerElement.m_LoadingScreenLocalization = ParseHelper.GetValueAsString(reader);
                        break;
                    default:
                        Debug.LogWarning("reader.Name not found " + reader.Name);
                        break;
                }
            }
            reader.Read();
        }

        return cSceneMarkerElement;
    }
}

/// <summary>
/// Base type for the items in ModelSceneMarker.m_sceneMarkers. m_markerName is the tag that the
/// Check methods match against and the first argument passed to Messenger.Broadcast.
/// </summary>
[Serializable]
public abstract class ModelSceneMarkerElement
{
    [XmlElement("MarkerName")] public string m_markerName = string.Empty;

    public ModelSceneMarkerElement()
    {
    }

    public ModelSceneMarkerElement(ModelSceneMarkerElement toCopy)
    {
        m_markerName = toCopy.m_markerName;
    }

    /// <summary>
    /// The base version returns null, so a subclass that does not override this would add a null
    /// entry when ModelSceneMarker is copied.
    /// </summary>
    public virtual ModelSceneMarkerElement CreateCopy()
    {
        return null;
    }

    public virtual void SendBroadcast(bool undo)
    {
    }
}

/// <summary>
/// A text marker whose value is the string in m_LId. CheckForTextMarker returns that string for a
/// matching tag.
/// </summary>
[Serializable]
public class ModelSceneMarkerText : ModelSceneMarkerElement
{
    /// <summary>
    /// Private, so XmlSerializer does not write it and ParseXml does not read it. It is kept only
    /// in memory and copied by the copy constructor.
    /// </summary>
    private String previousStep = string.Empty;

    [XmlElement("LId")] public string m_LId = string.Empty;
    /// <summary>
    /// Also not serialized. It is set only through SetIsTxtOnly, and a freshly parsed marker has it
    /// false.
    /// </summary>
    private bool m_isTxtOnly = false;

    public ModelSceneMarkerText()
    {
    }

    public ModelSceneMarkerText(ModelSceneMarkerText toCopy)
    {
        m_markerName = toCopy.m_markerName;
        m_LId = toCopy.m_LId;
        previousStep = toCopy.previousStep;
        m_isTxtOnly = toCopy.m_isTxtOnly;
    }

    public override ModelSceneMarkerElement CreateCopy()
    {
        return new ModelSceneMarkerText(this);
    }

    public override void SendBroadcast(bool undo)
    {
        Messenger.Broadcast<ModelSceneMarkerElement, bool>(m_markerName, this, undo);
    }

    public void SetIsTxtOnly(bool b)
    {
        m_isTxtOnly = b;
    }

    public bool IsTxtOnly()
    {
        return m_isTxtOnly;
    }

    public void AddPreviousStep(string cbText)
    {
        previousStep = cbText;
    }

    public String GetPreviousStep()
    {
        return previousStep;
    }

    /// <summary>
    /// Only MarkerName and LId are read. Any other child element triggers a warning and is skipped.
    /// </summary>
    public static ModelSceneMarkerText ParseXml(XmlReader reader)
    {
        ModelSceneMarkerText cSceneMarkerText = new ModelSceneMarkerText();

        int baseDepth = reader.Depth;
        while (reader.Depth == baseDepth)
        {
            reader.Read();
        }

        while (reader.Depth > baseDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    case "MarkerName":
                        cSceneMarkerText.m_markerName = ParseHelper.GetValueAsString(reader);
                        break;
                    case "LId":
                        cSceneMarkerText.m_LId = ParseHelper.GetValueAsString(reader);
                        break;
                    default:
                        Debug.LogWarning("reader.Name not found " + reader.Name);
                        break;
                }
            }
            reader.Read();
        }

        return cSceneMarkerText;
    }
}

/// <summary>
/// An image marker given by a URL and a sprite name. CheckForTextureMarker returns the whole object
/// rather than a single string.
/// </summary>
[Serializable]
public class ModelSceneMarkerTexture : ModelSceneMarkerElement
{
    private String previousStep = string.Empty;

    /// <summary>
    /// Unlike the other fields, these two have no initializer, so they stay null when the XML omits
    /// them.
    /// </summary>
    [XmlElement("URL")] public string m_url;
    [XmlElement("SpriteName")] public string m_spriteName;

    public ModelSceneMarkerTexture()
    {
        m_markerName = "";
    }

    public ModelSceneMarkerTexture(ModelSceneMarkerTexture toCopy)
    {
        m_markerName = toCopy.m_markerName;
        m_spriteName = toCopy.m_spriteName;
        m_url = toCopy.m_url;
        previousStep = toCopy.previousStep;
    }

    public override ModelSceneMarkerElement CreateCopy()
    {
        return new ModelSceneMarkerTexture(this);
    }

    public override void SendBroadcast(bool undo)
    {
        Messenger.Broadcast<ModelSceneMarkerElement, bool>(m_markerName, this, undo);
    }

    public void AddPreviousStep(string cbText)
    {
        previousStep = cbText;
    }

    public String GetPreviousStep()
    {
        return previousStep;
    }

    public static ModelSceneMarkerTexture ParseXml(XmlReader reader)
    {
        ModelSceneMarkerTexture cSceneMarkerTexture = new ModelSceneMarkerTexture();

        int baseDepth = reader.Depth;
        while (reader.Depth == baseDepth)
        {
            reader.Read();
        }

        while (reader.Depth > baseDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    case "MarkerName":
                        cSceneMarkerTexture.m_markerName = ParseHelper.GetValueAsString(reader);
                        break;
                    case "URL":
                        cSceneMarkerTexture.m_url = ParseHelper.GetValueAsString(reader);
                        break;
                    case "SpriteName":
                        cSceneMarkerTexture.m_spriteName = ParseHelper.GetValueAsString(reader);
                        break;
                    default:
                        Debug.LogWarning("reader.Name not found " + reader.Name);
                        break;
                }
            }
            reader.Read();
        }

        return cSceneMarkerTexture;
    }
}

/// <summary>
/// Describes one piece of media. SetPOIMedias builds these from a delimited string, and
/// CheckPOIMedias collects them again.
/// </summary>
[Serializable]
public class ModelSceneMediaMarker : ModelSceneMarkerElement
{
    public enum MediaType { Picture, Movie, Document, Audio, None }

    /// <summary>
    /// The field defaults to Picture, the first enum value, when it is not set.
    /// </summary>
    [XmlElement("MediaType")] public MediaType m_type;
    [XmlElement("IsLocalized")] public bool m_isLocalized = false;
    [XmlElement("Name")] public string m_name = "";
    [XmlElement("RealName")] public string m_realname = "";
    [XmlElement("URL")] public string m_url = ""; // url
    
    /// <summary>
    /// Runtime-only flag, left out of both JSON and XML output. It is still copied by the copy
    /// constructor.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    [XmlIgnore]
    public bool isThumbNail = false;

    public ModelSceneMediaMarker()
    {
    }

    public ModelSceneMediaMarker(ModelSceneMediaMarker toCopy)
    {
        m_markerName = toCopy.m_markerName;
        m_type = toCopy.m_type;
        m_name = toCopy.m_name;
        m_realname = toCopy.m_realname;
        m_url = toCopy.m_url;
        m_isLocalized = toCopy.m_isLocalized;
        isThumbNail = toCopy.isThumbNail;
    }

    public override ModelSceneMarkerElement CreateCopy()
    {
        return new ModelSceneMediaMarker(this);
    }
    
    public override void SendBroadcast(bool undo)
    {
        Messenger.Broadcast<ModelSceneMarkerElement, bool>(m_markerName, this, undo);
    }

    public static ModelSceneMediaMarker ParseXml(XmlReader reader)
    {
        ModelSceneMediaMarker cSceneMarkerMedia = new ModelSceneMediaMarker();

        int baseDepth = reader.Depth;
        while (reader.Depth == baseDepth)
        {
            reader.Read();
        }

        while (reader.Depth > baseDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    case "MarkerName":
                        cSceneMarkerMedia.m_markerName = ParseHelper.GetValueAsString(reader);
                        break;
                    case "MediaType":
                        // Enum.Parse is case-sensitive here, so the text must match a member name
                        // exactly. For example "Movie" works, while "movie" or an unknown name
                        // throws.
                        cSceneMarkerMedia.m_type = (MediaType)Enum.Parse(typeof(MediaType), ParseHelper.GetValueAsString(reader));
                        break;
                    case "Name":
                        cSceneMarkerMedia.m_name = ParseHelper.GetValueAsString(reader);
                        break;
                    case "RealName":
                        cSceneMarkerMedia.m_realname = ParseHelper.GetValueAsString(reader);
                        break;
                    case "URL":
                        cSceneMarkerMedia.m_url = ParseHelper.GetValueAsString(reader);
                        break;
                    case "IsLocalized":
                        cSceneMarkerMedia.m_isLocalized = ParseHelper.GetValueAsBool(reader);
                        break;
                    default:
                        Debug.LogWarning("reader.Name not found " + reader.Name);
                        break;
                }
            }
            reader.Read();
        }

        return cSceneMarkerMedia;
    }
}

/// <summary>
/// Container that is serialized as a flat sequence of MarkerText, MarkerTexture and MediaMarker
/// elements. The list may be null; every method checks for this before using it.
/// </summary>
[Serializable]
public class ModelSceneMarker
{
    /// <summary>
    /// The three XmlElement attributes let XmlSerializer choose the element name from each item's
    /// runtime type, and choose the type from the element name when reading.
    /// </summary>
    [XmlElement("MarkerText", typeof(ModelSceneMarkerText))]
    [XmlElement("MarkerTexture", typeof(ModelSceneMarkerTexture))]
    [XmlElement("MediaMarker", typeof(ModelSceneMediaMarker))]
    public System.Collections.Generic.List<ModelSceneMarkerElement> m_sceneMarkers;

    public ModelSceneMarker()
    {
    }

    /// <summary>
    /// With a null source the list stays null. With a non-null source that has no list, the copy
    /// gets an empty list instead of null.
    /// </summary>
    public ModelSceneMarker(ModelSceneMarker toCopy)
    {
        if (toCopy != null)
        {
            m_sceneMarkers = new System.Collections.Generic.List<ModelSceneMarkerElement>();
            if (toCopy.m_sceneMarkers != null)
            {
                foreach (ModelSceneMarkerElement elt in toCopy.m_sceneMarkers)
                {
                    // Each item is copied through its own CreateCopy override, so later edits to
                    // the copy do not affect the source's elements.
                    m_sceneMarkers.Add(elt.CreateCopy());
                }
            }
        }
    }
    /// <summary>
    /// Calls SendBroadcast(false) on each marker in list order.
    /// </summary>
    public void BroadcastAllMarkers()
    {
        if (m_sceneMarkers != null)
        {
            foreach (ModelSceneMarkerElement elt in m_sceneMarkers)
                elt.SendBroadcast(false);
        }
    }

    /// <summary>
    /// Check for ModelSceneMediaMarker
    /// </summary>
    /// <returns></returns>
    public System.Collections.Generic.List<ModelSceneMediaMarker> CheckPOIMedias()
    {
        System.Collections.Generic.List<ModelSceneMediaMarker> medias = new System.Collections.Generic.List<ModelSceneMediaMarker>();
        // Returns a new list, so callers can change it without touching m_sceneMarkers. The media
        // objects inside it are shared, not copied.
        if (m_sceneMarkers == null) return medias;
        foreach (ModelSceneMarkerElement elt in m_sceneMarkers)
        {
            if (elt is ModelSceneMediaMarker)
                medias.Add(elt as ModelSceneMediaMarker);
        }
        return medias;
    }

    /// <summary>
    /// Check For Text
    /// </summary>
    /// <returns></returns>
    public string CheckPOITitle()
    {
        return CheckForTextMarker("_MARKER_POI_TITLE_");
    }

    public string CheckPOIDescription()
    {
        return CheckForTextMarker("_MARKER_POI_DESCRIPTION_");
    }

    public string CheckPlayerTitle()
    {
        return CheckForTextMarker("_MARKER_MENU_TITLE_TEXT_");
    }

    public string CheckPlayerDescription()
    {
        return CheckForTextMarker("_MARKER_MENU_DESCRIPTION_TEXT_");
    }

    public ModelSceneMarkerTexture CheckPlayerImage()
    {
        return CheckForTextureMarker("_MARKER_MENU_IMG_");
    }

    public string CheckSequenceTitle()
    {
        return CheckForTextMarker("_MARKER_MENU_SCENE_TITLE_");
    }

    public string CheckSequenceDescription()
    {
        return CheckForTextMarker("_MARKER_MENU_SCENE_DESCRIP_");
    }

    public ModelSceneMarkerTexture CheckSequenceImage()
    {
        return CheckForTextureMarker("_MARKER_MENU_SCENE_IMG_");
    }

    public string CheckPlayerProjectName()
    {
        return CheckForTextMarker("_MARKER_MENU_SCENE_PJTNAME_");
    }

    public string CheckSequenceProjectName()
    {
        return CheckForTextMarker("_MARKER_MENU_SCENE_SQCNAME_");
    }

    public ModelSceneMarkerTexture CheckLoadingImage()
    {
        return CheckForTextureMarker("_MARKER_LOADING_IMG_");
    }

    /// <summary>
    /// Check for specific marker name and return it's value
    /// </summary>
    /// <param name="tag"></param>
    /// <returns></returns>
    public string CheckForTextMarker(string tag)
    {
        // Returns the m_LId of the first matching text marker, or an empty string when there is no
        // list or no match.
        if (m_sceneMarkers != null)
        {
            foreach (ModelSceneMarkerElement elt in m_sceneMarkers)
            {
                // The 'is' test also accepts subclasses of ModelSceneMarkerText, unlike the exact
                // type check in CheckForTextureMarker.
                if(elt is ModelSceneMarkerText && elt.m_markerName == tag)
                    return (elt as ModelSceneMarkerText).m_LId;
            }
        }
        return string.Empty;
    }

    public ModelSceneMarkerTexture CheckForTextureMarker(string tag)
    {
        if (m_sceneMarkers != null)
        {
            foreach (ModelSceneMarkerElement elt in m_sceneMarkers)
            {
                // An exact type comparison, so subclasses of ModelSceneMarkerTexture are not
                // matched. Returns null when nothing matches.
                if (elt.GetType() == typeof(ModelSceneMarkerTexture) && elt.m_markerName == tag)
                    return elt as ModelSceneMarkerTexture;
            }
        }
        return null;
    }

    /// <summary>
    /// Replaces all media markers with the entries parsed from the string and keeps every other
    /// marker. A null or empty string simply removes the existing media.
    /// </summary>
    public void SetPOIMedias(string mediasList)
    {
        // Besides removing old media, this call makes sure m_sceneMarkers is non-null before the
        // Add below.
        ClearMediasMarker();
        if (!string.IsNullOrEmpty(mediasList))
        {
            // Entries are separated by '|' and each one is "type;name". For example
            // "Movie;a.mp4|Picture;b.jpg" yields two markers: Movie a.mp4 and Picture b.jpg.
            string[] medias = mediasList.Split('|'); // "Document;ProjectName.pdf|Movie;file.mp4|Picture;myPicture.jpg"
            foreach(string media in medias)
            {
                // Each entry must contain a ';' for index 1 to exist. Any text after a second ';'
                // is ignored.
                string type = media.Split(';')[0];
                string name = media.Split(';')[1];
                // do a ModelSceneMediaMarker
                var newMediaMarker = new ModelSceneMediaMarker();
                newMediaMarker.m_name = name;
                // Only Document, Movie and Picture are recognised. Any other type text, including
                // "Audio", leaves m_type at its default of Picture.
                if (type == "Document")
                    newMediaMarker.m_type = ModelSceneMediaMarker.MediaType.Document;
                else if (type == "Movie")
                    newMediaMarker.m_type = ModelSceneMediaMarker.MediaType.Movie;
                else if (type == "Picture")
                    newMediaMarker.m_type = ModelSceneMediaMarker.MediaType.Picture;
                // New media markers get an empty m_markerName and are appended after the markers
                // that were kept.
                m_sceneMarkers.Add(newMediaMarker);
            }
        }
    }

    // Clear all ModelSceneMediaMarker
    public void ClearMediasMarker()
    {
        // A null list becomes an empty one, because there is nothing to remove.
        if (m_sceneMarkers == null)
        {
            m_sceneMarkers = new List<ModelSceneMarkerElement>();
            return;
        }
        List<ModelSceneMarkerElement> list = new List<ModelSceneMarkerElement>();
        // The filter uses an exact type match, so only plain ModelSceneMediaMarker items are
        // removed. The other markers keep their order.
        list = m_sceneMarkers.FindAll(marker => marker.GetType() != typeof(ModelSceneMediaMarker));
        // This clears the old list object before the field is pointed at the filtered copy. Any
        // other holder of the old reference will see it empty.
        m_sceneMarkers.Clear();
        m_sceneMarkers = list;
    }

    /// <summary>
    /// Builds the list from the three known child element names. Each child parser returns with the
    /// reader on the child's end tag, which the Read below then steps past.
    /// </summary>
    public static ModelSceneMarker ParseXml(XmlReader reader)
    {
        ModelSceneMarker cMarker = new ModelSceneMarker();

        cMarker.m_sceneMarkers = new System.Collections.Generic.List<ModelSceneMarkerElement>();
        int baseDepth = reader.Depth;
        while (reader.Depth == baseDepth)
        {
            reader.Read();
        }

        while (reader.Depth > baseDepth)
        {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
                switch (reader.Name)
                {
                    case "MarkerText":
                        cMarker.m_sceneMarkers.Add(ModelSceneMarkerText.ParseXml(reader));
                        break;
                    case "MarkerTexture":
                        cMarker.m_sceneMarkers.Add(ModelSceneMarkerTexture.ParseXml(reader));
                        break;
                    case "MediaMarker":
                        cMarker.m_sceneMarkers.Add(ModelSceneMediaMarker.ParseXml(reader));
                        break;
                    default:
                        Debug.LogWarning("reader.Name not found " + reader.Name);
                        break;
                }
            }
            reader.Read();
        }

        // A scene with no markers ends up with a null list rather than an empty one, so callers
        // must handle null.
        if (cMarker.m_sceneMarkers.Count == 0)
            cMarker.m_sceneMarkers = null;

        return cMarker;
    }
}
