// The sequence recorder (on the _RecorderSession prefab): records the main camera's frames at the chosen size and frame rate into a video (Motion-JPEG AVI) under the chosen folder, with its two canvases (the overlay filmed with the scene, the user's preview).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public class CameraCapture : MonoBehaviour
{
    #region Fields
    [SerializeField] private GameObject _canvasOverlayPrefab;
    [SerializeField] private GameObject _canvasUserPrefab;
    /// <summary>
    /// Passed to EncodeToJPG for every frame. Higher values give larger frames, and the AVI buffer
    /// sizes follow the largest frame.
    /// </summary>
    [SerializeField] private int _jpgQuality = 75;

    /// <summary>
    /// Instances made on request by the Instance methods. OnDestroy destroys them.
    /// </summary>
    private GameObject _canvasOverlay;
    private GameObject _canvasUser;

    /// <summary>
    /// These defaults apply until OnClickChooseResolution replaces them.
    /// </summary>
    private int _width = 1920;
    private int _height = 1080;
    private int _frameRate = 30;
    private string _fileName = "Record";
    private string _folder;
    private string _filePath;

    /// <summary>
    /// Non-null exactly while a recording runs. OnClickRecordButton uses it to decide between start
    /// and stop.
    /// </summary>
    private AviMjpegWriter _writer;
    private Coroutine _captureCoroutine;
    /// <summary>
    /// Seconds of frame time since the recording started, summed from Time.deltaTime. It decides
    /// how many video frames are due.
    /// </summary>
    private float _recordedTime;
    /// <summary>
    /// Created lazily at the record size, only when the camera's target doesn't match.
    /// StopRecording releases it.
    /// </summary>
    private RenderTexture _ownTarget;
    private Texture2D _frame;
    #endregion

    #region Canvases
    public GameObject InstanceCanvasOverlay()
    {
        _canvasOverlay = Instantiate(_canvasOverlayPrefab);
        return _canvasOverlay;
    }

    public void InstanceCanvasUser()
    {
        _canvasUser = Instantiate(_canvasUserPrefab);
    }
    #endregion

    #region Settings
    public void OnClickChooseResolution(int width, int height, int frameRate, string fileName)
    {
        // Width and height are kept at 2 or more and the rate at 1 or more, which also keeps
        // 1000000 / frameRate in the AVI header from dividing by zero. For example, (0, 0, 0,
        // null) gives a 2x2 video at 1 fps named "Record".
        _width = Mathf.Max(2, width);
        _height = Mathf.Max(2, height);
        _frameRate = Mathf.Max(1, frameRate);
        fileName = fileName ?? "";
        // Every invalid character, plus the path separators and the characters reserved on
        // Windows, becomes '_'. This keeps the name a single file inside the folder, so "a/b:c"
        // becomes "a_b_c".
        foreach (char c in Path.GetInvalidFileNameChars().Concat("\\/:*?\"<>|"))
        {
            fileName = fileName.Replace(c, '_');
        }
        _fileName = string.IsNullOrEmpty(fileName) ? "Record" : fileName;
    }

    // The settings popup escapes the folder's separators as "\\" (for ffmpeg's command line)
    public void SelectedPath(string path)
    {
        // Doubled separators are replaced first so that each pair yields one '/'. "C:\\Videos" and
        // "C:\Videos" both become "C:/Videos".
        _folder = path.Replace("\\\\", "/").Replace('\\', '/');
    }
    #endregion

    #region Record
    public void OnClickRecordButton()
    {
        if (_writer == null)
        {
            StartRecording();
        }
        else
        {
            StopRecording(false);
        }
    }

    private void StartRecording()
    {
        if (string.IsNullOrEmpty(_folder))
        {
            // Without a chosen folder, the recording goes to persistentDataPath. CreateDirectory
            // does nothing when the folder already exists.
            _folder = Application.persistentDataPath;
        }
        Directory.CreateDirectory(_folder);
        _filePath = Path.Combine(_folder, _fileName + ".avi");
        // An existing file is never overwritten. If "Record.avi" exists, "Record (1).avi" is
        // tried, then "Record (2).avi", and so on.
        for (int i = 1; File.Exists(_filePath); i++)
        {
            _filePath = Path.Combine(_folder, _fileName + " (" + i + ").avi");
        }

        _writer = new AviMjpegWriter(_filePath, _width, _height, _frameRate);
        // One texture is reused for every capture. It is RGB24 at the video size, so ReadPixels
        // fills it exactly.
        _frame = new Texture2D(_width, _height, TextureFormat.RGB24, false);
        _recordedTime = 0f;
        _captureCoroutine = StartCoroutine(CaptureFrames());
    }

    // The video keeps the chosen frame rate: a rendered frame is written as many times as the video's frames it covers (none when it is too close to the last one)
    private IEnumerator CaptureFrames()
    {
        while (true)
        {
            yield return new WaitForEndOfFrame();
            // This is the number of frames the video should hold to cover time up to
            // _recordedTime. At 30 fps, time 0 gives 1 frame; at 0.1 s it gives 4, so with 1
            // written the same JPEG is written 3 more times. The small epsilon stops a float sum
            // landing just below a whole number from dropping a frame.
            int framesDue = Mathf.FloorToInt(_recordedTime * _frameRate + 0.0001f) + 1;
            if (_writer.FrameCount < framesDue)
            {
                byte[] jpg = CaptureFrame();
                while (_writer.FrameCount < framesDue)
                {
                    _writer.WriteFrame(jpg);
                }
            }
            // Time is added after the write, so the first frame is stamped at 0. A long frame
            // makes the next capture fill the gap with repeats.
            _recordedTime += Time.deltaTime;
        }
    }

    // The main camera's image at the chosen size: its render target when it has one of this size, else a render into the recorder's own
    private byte[] CaptureFrame()
    {
        Camera camera = Camera.main;
        RenderTexture target = camera != null ? camera.targetTexture : null;
        // The camera renders again into the recorder's target only when it has no target or one of
        // another size. Its own target is restored at once, so its normal output is untouched.
        // Without a main camera, target stays null and the read comes from the screen.
        if (camera != null && (target == null || target.width != _width || target.height != _height))
        {
            if (_ownTarget == null)
            {
                _ownTarget = new RenderTexture(_width, _height, 24);
            }
            camera.targetTexture = _ownTarget;
            camera.Render();
            camera.targetTexture = target;
            target = _ownTarget;
        }

        RenderTexture previous = RenderTexture.active;
        // ReadPixels reads from the active render texture, so the target is made active for the
        // read. The previous one is restored afterwards.
        RenderTexture.active = target;
        _frame.ReadPixels(new Rect(0, 0, _width, _height), 0, 0);
        _frame.Apply();
        RenderTexture.active = previous;
        return _frame.EncodeToJPG(_jpgQuality);
    }

    public void StopRecording(bool forceStopAndDelete)
    {
        if (_captureCoroutine != null)
        {
            // The coroutine is stopped before the writer is closed, so no frame is written after
            // Close.
            StopCoroutine(_captureCoroutine);
            _captureCoroutine = null;
        }
        if (_writer != null)
        {
            _writer.Close();
            _writer = null;
            // The file is closed before the delete, so the write handle is released. Without the
            // flag, the finished video is kept.
            if (forceStopAndDelete && File.Exists(_filePath))
            {
                File.Delete(_filePath);
            }
        }
        if (_ownTarget != null)
        {
            _ownTarget.Release();
            _ownTarget = null;
        }
    }

    public void OpenFolderFileVideo()
    {
        // This opens the current folder through the system's file URL handler.
        Application.OpenURL("file://" + _folder);
    }

    void OnDestroy()
    {
        // Destroying the recorder finishes a running recording and keeps its file.
        StopRecording(false);
        if (_canvasOverlay != null) Destroy(_canvasOverlay);
        if (_canvasUser != null) Destroy(_canvasUser);
    }
    #endregion

    #region AVI
    // A RIFF AVI with one Motion-JPEG video stream: the header, a 'movi' list of '00dc' JPEG chunks and an 'idx1' index; the counts and sizes are written on Close.
    private sealed class AviMjpegWriter
    {
        private readonly BinaryWriter _out;
        private readonly int _frameRate;
        /// <summary>
        /// One entry per written frame. Key is the chunk's offset from the 'movi' FourCC, and Value
        /// is the JPEG length. FrameCount comes from this list.
        /// </summary>
        private readonly List<KeyValuePair<int, int>> _index = new List<KeyValuePair<int, int>>();
        /// <summary>
        /// File positions of placeholder ints that are written as 0 and patched in Close, once the
        /// sizes and counts are known.
        /// </summary>
        private readonly long _riffSizePos, _totalFramesPos, _maxBytesPos, _suggestedBufferPos, _lengthPos, _streamBufferPos, _moviSizePos, _moviStart;
        private int _maxFrameSize;

        public int FrameCount => _index.Count;

        public AviMjpegWriter(string path, int width, int height, int frameRate)
        {
            _frameRate = frameRate;
            _out = new BinaryWriter(new FileStream(path, FileMode.Create, FileAccess.Write));

            _riffSizePos = BeginList("RIFF", "AVI ");
            long hdrlSizePos = BeginList("LIST", "hdrl");

            // The 56-byte 'avih' holds 14 ints: time per frame, max bytes per second, padding,
            // flags, total frames, initial frames, streams, suggested buffer, width, height and
            // four reserved fields.
            FourCC("avih"); _out.Write(56);
            // This is integer division, so 30 fps gives 33333.
            _out.Write(1000000 / frameRate);            // microseconds per frame
            _maxBytesPos = _out.BaseStream.Position; _out.Write(0);
            _out.Write(0);                              // padding granularity
            _out.Write(0x10);                           // AVIF_HASINDEX
            _totalFramesPos = _out.BaseStream.Position; _out.Write(0);
            _out.Write(0);                              // initial frames
            _out.Write(1);                              // streams
            _suggestedBufferPos = _out.BaseStream.Position; _out.Write(0);
            _out.Write(width); _out.Write(height);
            _out.Write(0); _out.Write(0); _out.Write(0); _out.Write(0);

            long strlSizePos = BeginList("LIST", "strl");
            // The 56-byte 'strh' holds two FourCCs, the flags, two shorts, seven ints from initial
            // frames to sample size, and a rectangle of four shorts.
            FourCC("strh"); _out.Write(56);
            FourCC("vids"); FourCC("MJPG");
            _out.Write(0);                              // flags
            _out.Write((short)0); _out.Write((short)0); // priority, language
            _out.Write(0);                              // initial frames
            _out.Write(1); _out.Write(frameRate);       // scale, rate: frameRate frames a second
            _out.Write(0);                              // start
            _lengthPos = _out.BaseStream.Position; _out.Write(0);
            _streamBufferPos = _out.BaseStream.Position; _out.Write(0);
            _out.Write(-1);                             // quality
            _out.Write(0);                              // sample size
            _out.Write((short)0); _out.Write((short)0); _out.Write((short)width); _out.Write((short)height);

            FourCC("strf"); _out.Write(40);             // BITMAPINFOHEADER
            // The 40-byte header holds its size, the frame size, 1 plane, 24 bits, MJPG
            // compression and an uncompressed size (1920x1080 gives 6220800), then four zero ints.
            _out.Write(40); _out.Write(width); _out.Write(height);
            _out.Write((short)1); _out.Write((short)24);
            FourCC("MJPG");
            _out.Write(width * height * 3);
            _out.Write(0); _out.Write(0); _out.Write(0); _out.Write(0);
            EndList(strlSizePos);
            EndList(hdrlSizePos);

            _moviSizePos = BeginList("LIST", "movi");
            _moviStart = _moviSizePos + 4;              // the index's offsets count from the 'movi' FourCC
        }

        public void WriteFrame(byte[] jpg)
        {
            // The offset is taken before the chunk header. The first frame gets 4, right after the
            // 'movi' FourCC, and later offsets include any pad byte since they come from the
            // stream position.
            _index.Add(new KeyValuePair<int, int>((int)(_out.BaseStream.Position - _moviStart), jpg.Length));
            FourCC("00dc");
            _out.Write(jpg.Length);
            _out.Write(jpg);
            // RIFF chunks are word-aligned. Odd-length data gets one pad byte that the chunk size
            // doesn't count.
            if (jpg.Length % 2 == 1)
            {
                _out.Write((byte)0);
            }
            _maxFrameSize = Mathf.Max(_maxFrameSize, jpg.Length);
        }

        public void Close()
        {
            // Order matters: the movi list is closed first, then 'idx1' is written after it inside
            // RIFF (16 bytes per entry), and only then is the RIFF size taken.
            EndList(_moviSizePos);
            FourCC("idx1");
            _out.Write(_index.Count * 16);
            foreach (KeyValuePair<int, int> entry in _index)
            {
                FourCC("00dc");
                _out.Write(0x10);                       // AVIIF_KEYFRAME
                _out.Write(entry.Key);
                _out.Write(entry.Value);
            }
            EndList(_riffSizePos);

            Patch(_totalFramesPos, _index.Count);
            Patch(_lengthPos, _index.Count);
            // Max bytes per second is estimated as the largest frame times the rate, and each
            // buffer is the largest frame plus its 8-byte chunk header. For example, a 100000-byte
            // frame at 30 fps gives 3000000 and 100008.
            Patch(_maxBytesPos, _maxFrameSize * _frameRate);
            Patch(_suggestedBufferPos, _maxFrameSize + 8);
            Patch(_streamBufferPos, _maxFrameSize + 8);
            _out.Close();
        }

        private void FourCC(string code)
        {
            _out.Write(Encoding.ASCII.GetBytes(code));
        }

        // Writes the list's header and returns where its size goes
        private long BeginList(string list, string type)
        {
            FourCC(list);
            long sizePos = _out.BaseStream.Position;
            _out.Write(0);
            FourCC(type);
            return sizePos;
        }

        private void EndList(long sizePos)
        {
            // The size counts everything after the size field itself. A list holding only its type
            // FourCC gets 4.
            Patch(sizePos, (int)(_out.BaseStream.Position - sizePos - 4));
        }

        private void Patch(long position, int value)
        {
            // The position is restored after patching, so later writes continue at the end of the
            // file.
            long end = _out.BaseStream.Position;
            _out.BaseStream.Position = position;
            _out.Write(value);
            _out.BaseStream.Position = end;
        }
    }
    #endregion
}
