/*
 * Defines a MonoBehaviour whose Start and Update methods have empty bodies.
 */
using UnityEngine;

public class RotationTabViewEditor : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
