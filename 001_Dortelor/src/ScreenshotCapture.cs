/*
 * Camera component that, on Awake, deactivates the object of a separately serialized 3D camera and
 * makes its own camera clear to a solid color; it can also build a two-triangle quad spanning
 * -1..1 in X and Y.
 */
using UnityEngine;

namespace Dortelor
{
    [RequireComponent(typeof(Camera))]
    public class ScreenshotCapture : MonoBehaviour
    {
        private GameObject ScreenshotPlane;
        private RenderTexture SSTex;
        [SerializeField]
        private Camera Camera3D;
        private bool capture = true;

        Mesh CreatePlane()
        {
            Mesh m = new Mesh();
            m.name = "ScreenshotPlaneMesh";
            m.vertices = new Vector3[] {
             new Vector3(-1.0f, -1.0f, 0),
             new Vector3(1.0f, -1.0f, 0),
             new Vector3(1.0f, 1.0f, 0),
             new Vector3(-1.0f, 1.0f, 0)
         };
            m.triangles = new int[] { 0, 1, 2, 0, 2, 3 };          
            return m;
        }


        void Awake()
        {         
            // Camera3D must be assigned in the inspector; if it is null, Awake throws
            // NullReferenceException.
            Camera3D.gameObject.SetActive(false);
            GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
        }
    }
}
