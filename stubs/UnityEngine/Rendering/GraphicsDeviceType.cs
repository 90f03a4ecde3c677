// Stand-in for UnityEngine.Rendering.GraphicsDeviceType (the graphics API in use), which no registry
// serves. Nothing renders here, so SystemInfo reports the Null device. Called members only.
namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Null = 4
    }
}
