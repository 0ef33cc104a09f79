// Stand-in for the UI and Netcode packages' members the plug-in and the game use.
namespace UnityEngine.UI
{
    public class RawImage : MonoBehaviour
    {
        public Texture texture { get; set; }
    }
}

namespace Unity.Netcode
{
    public class NetworkBehaviour : UnityEngine.MonoBehaviour
    {
        // Stand-in only: the host sets ownership directly, there is no network session.
        public bool IsOwner { get; set; }
    }
}
