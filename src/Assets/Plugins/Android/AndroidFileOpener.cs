/*
 * Names three file kinds, numbered from zero, for a static entry point that takes a location and a
 * kind.
 */
using UnityEngine;

public class AndroidFileOpener
{						
    public enum fileType
    {
        Image = 0,
        Video ,
        PDF
    }

    public static void OpenFile(string textureUrl, fileType type)
    {
    }
}
