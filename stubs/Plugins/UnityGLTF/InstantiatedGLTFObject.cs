// Stand-in for UnityGLTF's InstantiatedGLTFObject (UnityGLTF): the marker component of objects a glTF import made.
using UnityEngine;

namespace UnityGLTF {
    public partial class InstantiatedGLTFObject : MonoBehaviour {
    }
}
