// Stand-in for Unity's GUIUtility: the clipboard, kept in memory.
namespace UnityEngine {
    public partial class GUIUtility {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
