/*
 * Holds a prefab for list entries; InitReference has an empty body.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class UIListObjects : MonoBehaviour
{
    public GameObject uiElementPrefab;


    public void InitReference()
    {
        
    }


   
}
