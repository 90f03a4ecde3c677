// Stand-in for UnityEngine.Object (the base of Unity's assets and components), which no registry
// serves. Called members only.
namespace UnityEngine
{
    public class Object
    {
    }
}
