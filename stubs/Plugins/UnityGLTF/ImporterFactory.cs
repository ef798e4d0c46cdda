// Stand-in for UnityGLTF's ImporterFactory and DefaultImporterFactory (UnityGLTF): ScriptableObjects that make scene importers.
using UnityEngine;

namespace UnityGLTF {
    public abstract partial class ImporterFactory : ScriptableObject {
        public abstract GLTFSceneImporter CreateSceneImporter(string gltfFileName, ImportOptions options);
    }

    public partial class DefaultImporterFactory : ImporterFactory {
        public override GLTFSceneImporter CreateSceneImporter(string gltfFileName, ImportOptions options) {
            return new GLTFSceneImporter(gltfFileName, options);
        }
    }
}
