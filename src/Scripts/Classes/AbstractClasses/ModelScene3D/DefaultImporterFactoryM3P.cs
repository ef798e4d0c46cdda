// DefaultImporterFactory.CreateCustomSceneImporter: the project's addition to UnityGLTF's factory (an extension: the factory lives in the asset's assembly).
namespace UnityGLTF
{
    public static class DefaultImporterFactoryM3P
    {
        public static GLTFSceneImporterM3PCustom CreateCustomSceneImporter(this DefaultImporterFactory factory, string gltfFileName, ImportOptions options)
        {
            return new GLTFSceneImporterM3PCustom(gltfFileName, options);
        }
    }
}
