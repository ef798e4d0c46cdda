using UnityEngine;

/// <summary>
/// The class has no members, so adding it to an object changes nothing.
/// </summary>
public class NotchSafeAeraFitter : MonoBehaviour
{
}
