// Stand-in for Unity's AudioListener (the component on the main camera): nothing is heard.
namespace UnityEngine {
    public partial class AudioListener : Behaviour {
    }
}
