/*
 * Applies a depth-of-field post effect on the camera it sits on. Global keywords switch to DOF_ON
 * before this camera renders and back to DOF_OFF after it. OnRenderImage lazily builds the
 * material, pushes the focus settings, then runs pass 0 into a quarter-size temporary texture and
 * pass 1 from the source into the destination.
 */
using UnityEngine;

[ExecuteInEditMode]
[ExecuteAlways]
[ImageEffectAllowedInSceneView]
public class DOF : MonoBehaviour
{
    private Material mat;
    private RenderTexture rt;

    public float blur = 1.0f;

    public float farStart = 1.0f;
    public float farDistance = 1.0f;
    public float nearStart = 1.0f;
    public float nearDistance = 1.0f;
    public float focalPlane = 1.0f;

    [SerializeField]
    private bool visualizeFocus;

    private void OnPreRender()
    {
        Shader.DisableKeyword("DOF_OFF");
        Shader.EnableKeyword("DOF_ON");
    }

    private void OnRenderImage(RenderTexture Src, RenderTexture Dst)
    {
        if (this.mat == null)
        {
            this.mat = new Material(Shader.Find("Hidden/DOF"));
        }
        
        // These are set as globals, so any shader reading these names sees them, not only this
        // material.
        Shader.SetGlobalFloat("fdofstart", farStart);
        Shader.SetGlobalFloat("fdofdist", farDistance);
        Shader.SetGlobalFloat("ndofstart", nearStart);
        Shader.SetGlobalFloat("ndofdist", nearDistance);
        Shader.SetGlobalFloat("fdepth", focalPlane);

        this.mat.SetFloat("_BlurSize", this.blur);

        if (visualizeFocus)
        {
            this.mat.EnableKeyword("DEBUG_FOCUS");
        }
        else
        {
            this.mat.DisableKeyword("DEBUG_FOCUS");
        }

        // Integer division, so 1920x1080 gives 480x270.
        rt = RenderTexture.GetTemporary(Src.width/4, Src.height/4);
        
        Graphics.Blit(Src, rt, this.mat, 0);
        // This is bound only after pass 0 has filled it, because pass 1 samples it as its blur
        // input.
        this.mat.SetTexture("_BlurTex", rt);

        Graphics.Blit(Src, Dst, this.mat, 1);
        // The texture is released only after the composite pass, which still reads it.
        RenderTexture.ReleaseTemporary(rt);
    }

    private void OnPostRender()
    {
        Shader.DisableKeyword("DOF_ON");
        Shader.EnableKeyword("DOF_OFF");
    }

    /// <summary>
    /// The material goes with the component, and with each script reload in edit mode; the next
    /// OnRenderImage makes a new one.
    /// </summary>
    private void OnDisable()
    {
        DestroyImmediate(this.mat);
    }
}
