/*
 * Cutting tool panel component whose Start and Update are empty.
 */
using UnityEngine;

public class CuttingToolPanelViewExternalViewer : MonoBehaviour
{
    #region UNITY METHODS
    void Start()
    {
    }
    void Update()
    {
    }
    #endregion
}
