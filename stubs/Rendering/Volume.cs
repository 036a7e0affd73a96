// Stand-in for URP's Volume: a component holding a profile and its blend settings; nothing is drawn.
namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile;
        public float priority;
        public bool isGlobal;
        public float weight = 1f;
    }
}
