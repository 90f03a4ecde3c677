// Stand-in for UnityEngine.Debug (Unity's log), which no registry serves. Called members only.
namespace UnityEngine
{
    public static class Debug
    {
    }
}
