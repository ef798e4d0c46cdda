/*
 * Serializable data holder with no behavior. Its public fields are boolean flags and strings for a
 * document's ids, title, authoring tool, author, timestamps, revision, size and conversion-failure
 * text; timestamps and size are stored as strings.
 */
using System;

[Serializable]
public class InfoDocumentConvertServer
{
    public bool sdFile;
    public bool mdFile;
    public bool hdFile;
    public bool xmlFile;
    public string conversionFailedSaveFiles;
    public string onversionFailedMissingFiles;
    public string idTft;
    public string title;
    public string authoringTool;
    public string author;
    public string userId;
    public string companyId;
    public string creationDateTimestamp;
    public string modificationDateTimestamp;
    public string revisionNumbe;
    public string size;
    public bool thumbnail;
}
