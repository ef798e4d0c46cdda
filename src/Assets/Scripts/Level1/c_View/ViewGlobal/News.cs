/*
 * Serializable data shapes for a news feed: entries with a timestamp and text lists.
 */
using System.Collections.Generic;

[System.Serializable]
public class News {
    public string timestamp;
    public List<string> title;
    public List<string> description;
}

[System.Serializable]
public class NewsList {
    public List<News> news = new List<News>();
}
