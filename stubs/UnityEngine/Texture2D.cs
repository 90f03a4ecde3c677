// Stand-in for UnityEngine.Texture2D (an image), which no registry serves. A renderer is not
// rebuilt: it holds no pixels. Called members only.
namespace UnityEngine
{
    public class Texture2D : Object
    {
    }
}
