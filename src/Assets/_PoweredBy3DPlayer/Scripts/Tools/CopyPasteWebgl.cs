/*
 * Declares a MonoBehaviour with no members, so it adds no behavior.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CopyPasteWebgl : MonoBehaviour
{
}
