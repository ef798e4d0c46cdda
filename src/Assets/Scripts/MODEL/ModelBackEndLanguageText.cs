/*
 * Holds one localized text, a key plus a string per language, with a field-by-field copy
 * constructor and a readable dump of all values for logging.
 */
using System;

[Serializable]
public class ModelBackEndLanguageText : ModelBackEndGeneric<ModelBackEndLanguageText>
{
    public string nameKey;
    public string fr;
    public string en;
    public string es;
    public string it;
    public string de;

    public ModelBackEndLanguageText()
    {

    }

    /// <summary>
    /// Copies every field, the inherited id and timestamps included; all of them are strings or
    /// numbers, so the copy shares no mutable state.
    /// </summary>
    public ModelBackEndLanguageText(ModelBackEndLanguageText toCopy)
    {
        id = toCopy.id;
        created = toCopy.created;
        lastUpdated = toCopy.lastUpdated;
        nameKey = toCopy.nameKey;
        fr = toCopy.fr;
        en = toCopy.en;
        es = toCopy.es;
        it = toCopy.it;
        de = toCopy.de;
    }

    public string ToString()
    {
        return "nameKey " + nameKey + " fr : " + fr + " - en : " + en + " - es : " + es + " - it : " + it + " - de : " + de;
    }
}
