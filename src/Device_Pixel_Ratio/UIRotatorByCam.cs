/*
 * Each frame copies the rotation of the object named CameraTarget; if none exists at Awake,
 * nothing moves.
 */
using UnityEngine;

public class UIRotatorByCam : MonoBehaviour
{
    private Transform camRef;
    void Awake()
    {
        if (GameObject.Find("CameraTarget") != null)
        {
            camRef = GameObject.Find("CameraTarget").GetComponent<Transform>();
        }
    }

    void Update()
    {
        if (camRef != null)
        {
            this.gameObject.transform.eulerAngles = camRef.eulerAngles;

        }
    }

}
