/*
 * Once in Start, replaces every "<date>" token in the TMP_Text with the current local date or time
 * in the selected format. Text without the token is left unchanged.
 */
using System;
using TMPro;
using UnityEngine;

public class CurrentDateModifier : MonoBehaviour
{
    [SerializeField] DateType _dateType;

    void Start()
    {
        TMP_Text textMesh = GetComponent<TMP_Text>();
        
        string text = textMesh.text;
        if (text.Contains("<date>"))
        {
            switch (_dateType)
            {
                case DateType.FullDateAndTime:
                    // DateTime.ToString() uses the current culture's general format, so the output
                    // varies by locale.
                    text = text.Replace("<date>", DateTime.Now.ToString());
                    break;
                case DateType.FullDate:
                    // Date only zeroes the time of day; the parameterless ToString still prints
                    // it, for example as 00:00:00.
                    text = text.Replace("<date>", DateTime.Now.Date.ToString());
                    break;
                case DateType.Year:
                    text = text.Replace("<date>", DateTime.Now.Year.ToString());
                    break;
           
            }

       
            textMesh.text = text;
        }

    }

    public enum DateType
    {
        FullDateAndTime,
        FullDate,
        Year
    }
}
