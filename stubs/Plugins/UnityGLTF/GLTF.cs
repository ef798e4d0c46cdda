// Stand-in for UnityGLTF's GLTF namespace (the glTF schema side): the errors the importer raises on files it cannot read.
using System;

namespace GLTF {
    public partial class GLTFLoadException : Exception {
        public GLTFLoadException(string message) : base(message) { }
        public GLTFLoadException(string message, Exception inner) : base(message, inner) { }
    }
}
