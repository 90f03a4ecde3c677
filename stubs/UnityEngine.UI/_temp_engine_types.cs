// Throwaway: engine asset types that another helper writes in stubs/UnityEngine/. Delete on merge.
namespace UnityEngine
{
    public class Sprite : Object { }
    public class Texture : Object { }
    public class Camera : Behaviour
    {
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }
}
