/// <summary>
/// Immutable holder for a type, title and value string, set once in the constructor and exposed
/// through read-only properties.
/// </summary>
public class Metadata
{
    private string _type;
    private string _title;
    private string _value;

    public Metadata(string type, string title, string value)
    {
        _type = type;
        _title = title;
        _value = value;
    }

    public string Type
    {
        get { return _type; }
    }

    public string Title
    {
        get { return _title; }
    }

    public string Value
    {
        get { return _value; }
    }
}
