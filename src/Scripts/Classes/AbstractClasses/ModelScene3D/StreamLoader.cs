// UnityGLTF.Loader.StreamLoader: the project's data loader that gives the importer a glb already in memory (unzipped or downloaded).
using System.IO;
using System.Threading.Tasks;

namespace UnityGLTF.Loader
{
    public class StreamLoader : IDataLoader
    {
        private readonly Stream _stream;

        public StreamLoader(Stream stream)
        {
            _stream = stream;
        }

        // Whatever the file name, the stream given at construction, from its start.
        public Task<Stream> LoadStreamAsync(string relativeFilePath)
        {
            if (_stream != null && _stream.CanSeek)
            {
                _stream.Position = 0;
            }
            return Task.FromResult(_stream);
        }
    }
}
