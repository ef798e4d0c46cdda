// Stand-in for UnityGLTF's ImportOptions and data loader interface (UnityGLTF, UnityGLTF.Loader): where the importer reads the glTF/glb bytes from.
using System.IO;
using System.Threading.Tasks;

namespace UnityGLTF.Loader {
    public partial interface IDataLoader {
        Task<Stream> LoadStreamAsync(string relativeFilePath);
    }
}

namespace UnityGLTF {
    public partial class ImportOptions {
        public Loader.IDataLoader DataLoader;
    }
}
