// Stand-in for URP's VolumeComponent: a set of parameters in a profile; here data only.
namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject
    {
    }
}
