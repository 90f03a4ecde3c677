/*
 * Resizes a camera's target render texture once in Start, and only while that texture has not been
 * created yet, scaling it relative to the screen by rtScale.
 */
using UnityEngine;

namespace Dortelor
{
    
    public class RenderTargetScaler : MonoBehaviour
    {
        [Range(0.1f, 1.0f)]
        public float rtScale = 1.0f;

        public bool maintainAspectRatio = true;
    
        void Start()
        {
            Camera cam = GetComponent<Camera>();
        
            if (!cam.targetTexture.IsCreated())
            {
                if (maintainAspectRatio)
                {
                    // For example, a 1280x720 texture on a 1080-pixel-high screen with rtScale 0.5
                    // gives a ratio of 1.5×0.5=0.75 and a size of 960x540. The texture keeps its
                    // own aspect ratio, not the screen's.
                    float ratio = (float) Screen.height / (float) cam.targetTexture.height;
                    ratio *= rtScale;

                    // NOTE additional render texture size change is handled elsewhere (quality settings)
                    cam.targetTexture.height = (int)(cam.targetTexture.height * ratio);
                    cam.targetTexture.width = (int)(cam.targetTexture.width * ratio);
                }
                else
                {
                    cam.targetTexture.height = (int) (Screen.height * rtScale);
                    cam.targetTexture.width = (int) (Screen.width * rtScale);
                }
            }
        }
    }
}
