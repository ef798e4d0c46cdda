/*
 * Each frame, this object's rotation is overwritten with the camera's Euler rotation from
 * CameraManager plus an extra 90 degrees about z. The class keeps no state of its own. Update
 * needs CameraManager.Instance to be reachable on every frame it runs. TestGizmo lists Euler
 * triples built from 0, 45, 90, 135 and 180 degrees, indexed 0 to 91.
 */
using UnityEngine;

/// <summary>
/// Any rotation given to this object by other code or by animation is replaced on the next Update.
/// The value is written to world rotation, so a parent's rotation has no effect on the result.
/// </summary>
public class GizmoOrthonormalCoordinateSystemExternalViewer : MonoBehaviour
{
    private void Update()
    {
        // Vector3.forward * 90f is (0, 0, 90), which is added to the camera's angles before the
        // conversion. For example, a camera rotation of (30, 45, 0) gives Quaternion.Euler(30, 45,
        // 90). Unity applies those angles about z first, then x, then y.
        gameObject.transform.rotation = Quaternion.Euler(CameraManager.Instance.GetCamRotation() + Vector3.forward * 90f);
    }

    private void TestGizmo() {
        Vector3 currentRotation = Vector3.zero;
        int state = 0;
        // The cases are grouped by which axes are non-zero. Cases 0-3 turn z only, 4-7 turn y only
        // and 8-11 turn x only. For cases 12-27 the index is 12 + 4*zi + yi, and for cases 28-91
        // it is 28 + 16*zi + 4*xi + yi. Here xi, yi and zi are 0 to 3 for 45, 90, 135 and 180
        // degrees. For example, 61 = 28 + 32 + 0 + 1 gives (45, 90, 135). With state at 0, the
        // case that matches is (0, 0, 45).
        switch (state)
        {
            case 0:
                new Vector3(0f, 0f, 45f);
                break;
            case 1:
                new Vector3(0f, 0f, 90f);
                break;
            case 2:
                new Vector3(0f, 0f, 135f);
                break;
            case 3:
                new Vector3(0f, 0f, 180f);
                break;
            case 4:
                new Vector3(0f, 45f, 0f);
                break;
            case 5:
                new Vector3(0f, 90f, 0f);
                break;
            case 6:
                new Vector3(0f, 135f, 0f);
                break;
            case 7:
                new Vector3(0f, 180f, 0f);
                break;
            case 8:
                new Vector3(45f, 0f, 0f);
                break;
            case 9:
                new Vector3(90f, 0f, 0f);
                break;
            case 10:
                new Vector3(135f, 0f, 0f);
                break;
            case 11:
                new Vector3(180f, 0f, 0f);
                break;
            case 12:
                new Vector3(0f, 45f, 45f);
                break;
            case 13:
                new Vector3(0f, 90f, 45f);
                break;
            case 14:
                new Vector3(0f, 135f, 45f);
                break;
            case 15:
                new Vector3(0f, 180f, 45f);
                break;
            case 16:
                new Vector3(0f, 45f, 90f);
                break;
            case 17:
                new Vector3(0f, 90f, 90f);
                break;
            case 18:
                new Vector3(0f, 135f, 90f);
                break;
            case 19:
                new Vector3(0f, 180f, 90f);
                break;
            case 20:
                new Vector3(0f, 45f, 135f);
                break;
            case 21:
                new Vector3(0f, 90f, 135f);
                break;
            case 22:
                new Vector3(0f, 135f, 135f);
                break;
            case 23:
                new Vector3(0f, 180f, 135f);
                break;
            case 24:
                new Vector3(0f, 45f, 180f);
                break;
            case 25:
                new Vector3(0f, 90f, 180f);
                break;
            case 26:
                new Vector3(0f, 135f, 180f);
                break;
            case 27:
                new Vector3(0f, 180f, 180f);
                break;
            case 28:
                new Vector3(45f, 45f, 45f);
                break;
            case 29:
                new Vector3(45f, 90f, 45f);
                break;
            case 30:
                new Vector3(45f, 135f, 45f);
                break;
            case 31:
                new Vector3(45f, 180f, 45f);
                break;
            case 32:
                new Vector3(90f, 45f, 45f);
                break;
            case 33:
                new Vector3(90f, 90f, 45f);
                break;
            case 34:
                new Vector3(90f, 135f, 45f);
                break;
            case 35:
                new Vector3(90f, 180f, 45f);
                break;
            case 36:
                new Vector3(135f, 45f, 45f);
                break;
            case 37:
                new Vector3(135f, 90f, 45f);
                break;
            case 38:
                new Vector3(135f, 135f, 45f);
                break;
            case 39:
                new Vector3(135f, 180f, 45f);
                break;
            case 40:
                new Vector3(180f, 45f, 45f);
                break;
            case 41:
                new Vector3(180f, 90f, 45f);
                break;
            case 42:
                new Vector3(180f, 135f, 45f);
                break;
            case 43:
                new Vector3(180f, 180f, 45f);
                break;
            case 44:
                new Vector3(45f, 45f, 90f);
                break;
            case 45:
                new Vector3(45f, 90f, 90f);
                break;
            case 46:
                new Vector3(45f, 135f, 90f);
                break;
            case 47:
                new Vector3(45f, 180f, 90f);
                break;
            case 48:
                new Vector3(90f, 45f, 90f);
                break;
            case 49:
                new Vector3(90f, 90f, 90f);
                break;
            case 50:
                new Vector3(90f, 135f, 90f);
                break;
            case 51:
                new Vector3(90f, 180f, 90f);
                break;
            case 52:
                new Vector3(135f, 45f, 90f);
                break;
            case 53:
                new Vector3(135f, 90f, 90f);
                break;
            case 54:
                new Vector3(135f, 135f, 90f);
                break;
            case 55:
                new Vector3(135f, 180f, 90f);
                break;
            case 56:
                new Vector3(180f, 45f, 90f);
                break;
            case 57:
                new Vector3(180f, 90f, 90f);
                break;
            case 58:
                new Vector3(180f, 135f, 90f);
                break;
            case 59:
                new Vector3(180f, 180f, 90f);
                break;
            case 60:
                new Vector3(45f, 45f, 135f);
                break;
            case 61:
                new Vector3(45f, 90f, 135f);
                break;
            case 62:
                new Vector3(45f, 135f, 135f);
                break;
            case 63:
                new Vector3(45f, 180f, 135f);
                break;
            case 64:
                new Vector3(90f, 45f, 135f);
                break;
            case 65:
                new Vector3(90f, 90f, 135f);
                break;
            case 66:
                new Vector3(90f, 135f, 135f);
                break;
            case 67:
                new Vector3(90f, 180f, 135f);
                break;
            case 68:
                new Vector3(135f, 45f, 135f);
                break;
            case 69:
                new Vector3(135f, 90f, 135f);
                break;
            case 70:
                new Vector3(135f, 135f, 135f);
                break;
            case 71:
                new Vector3(135f, 180f, 135f);
                break;
            case 72:
                new Vector3(180f, 45f, 135f);
                break;
            case 73:
                new Vector3(180f, 90f, 135f);
                break;
            case 74:
                new Vector3(180f, 135f, 135f);
                break;
            case 75:
                new Vector3(180f, 180f, 135f);
                break;
            case 76:
                new Vector3(45f, 45f, 180f);
                break;
            case 77:
                new Vector3(45f, 90f, 180f);
                break;
            case 78:
                new Vector3(45f, 135f, 180f);
                break;
            case 79:
                new Vector3(45f, 180f, 180f);
                break;
            case 80:
                new Vector3(90f, 45f, 180f);
                break;
            case 81:
                new Vector3(90f, 90f, 180f);
                break;
            case 82:
                new Vector3(90f, 135f, 180f);
                break;
            case 83:
                new Vector3(90f, 180f, 180f);
                break;
            case 84:
                new Vector3(135f, 45f, 180f);
                break;
            case 85:
                new Vector3(135f, 90f, 180f);
                break;
            case 86:
                new Vector3(135f, 135f, 180f);
                break;
            case 87:
                new Vector3(135f, 180f, 180f);
                break;
            case 88:
                new Vector3(180f, 45f, 180f);
                break;
            case 89:
                new Vector3(180f, 90f, 180f);
                break;
            case 90:
                new Vector3(180f, 135f, 180f);
                break;
            case 91:
                new Vector3(180f, 180f, 180f);
                break;
            // Any index outside 0 to 91 lands here and does nothing.
            default:
                break;
        }
    }
}
