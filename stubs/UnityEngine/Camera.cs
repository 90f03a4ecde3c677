// Stand-in for UnityEngine.Camera, which no registry serves. Every camera here is orthographic:
// ScreenToWorldPoint and WorldToScreenPoint do that maths from orthographicSize, the camera's
// position and rotation, and its pixel size (its target texture's, else the Screen's). Nothing is
// drawn: Render() records the call and sends the camera's scripts OnPreRender, OnRenderImage (a
// chain of image effects through temporary render textures, ending in the target texture; null is
// the screen) and OnPostRender, with Camera.current set meanwhile, as Unity does. The frame loop
// renders no camera by itself. Called members only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2
    }

    public class Camera : Behaviour
    {
        private static readonly Dictionary<Type, MethodInfo> _imageEffects = new Dictionary<Type, MethodInfo>();

        [SerializeField]
        private float m_OrthographicSize = 5f;
        [SerializeField]
        private RenderTexture m_TargetTexture;
        [SerializeField]
        private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        // An HDR camera hands its image effects a DefaultHDR source, otherwise a Default one.
        [SerializeField]
        private bool m_HDR = true;

        /// <summary>One Camera.Render: the camera and the texture it rendered into (null: the screen).</summary>
        public sealed class RenderCall
        {
            public Camera camera;
            public RenderTexture target;
        }

        /// <summary>Every Render so far, in order (a stand-in read-back; a test may clear it).</summary>
        public static readonly List<RenderCall> renders = new List<RenderCall>();

        /// <summary>The camera that is rendering, during its Render; otherwise null.</summary>
        public static Camera current { get; private set; }

        public float orthographicSize
        {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }

        public RenderTexture targetTexture
        {
            get { return m_TargetTexture; }
            set { m_TargetTexture = value; }
        }

        public CameraClearFlags clearFlags
        {
            get { return m_ClearFlags; }
            set { m_ClearFlags = value; }
        }

        private int PixelWidth
        {
            get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; }
        }

        private int PixelHeight
        {
            get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; }
        }

        // Half the view's width and height in world units.
        private Vector2 HalfExtents()
        {
            float aspect = PixelHeight > 0 ? (float)PixelWidth / PixelHeight : 1f;
            return new Vector2(m_OrthographicSize * aspect, m_OrthographicSize);
        }

        /// <summary>Screen pixels (z: distance in front of the camera) to a world point.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtents();
            var local = new Vector3(
                (position.x / Mathf.Max(PixelWidth, 1) * 2f - 1f) * half.x,
                (position.y / Mathf.Max(PixelHeight, 1) * 2f - 1f) * half.y,
                position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>A world point to screen pixels; z is its distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector2 half = HalfExtents();
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(
                (local.x / half.x + 1f) / 2f * PixelWidth,
                (local.y / half.y + 1f) / 2f * PixelHeight,
                local.z);
        }

        public void Render()
        {
            renders.Add(new RenderCall { camera = this, target = m_TargetTexture });
            Camera previous = current;
            current = this;
            try
            {
                List<MonoBehaviour> scripts = gameObject.GetComponents<MonoBehaviour>().Where(s => s.isActiveAndEnabled).ToList();
                foreach (MonoBehaviour s in scripts)
                {
                    Engine.Send(s, "OnPreRender");
                }
                List<MonoBehaviour> effects = scripts.Where(s => ImageEffect(s.GetType()) != null).ToList();
                if (effects.Count > 0)
                {
                    RenderTextureFormat format = m_HDR ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default;
                    RenderTexture source = RenderTexture.GetTemporary(PixelWidth, PixelHeight, 24, format);
                    for (int i = 0; i < effects.Count; i++)
                    {
                        RenderTexture dest = i == effects.Count - 1 ? m_TargetTexture : RenderTexture.GetTemporary(PixelWidth, PixelHeight, 24, format);
                        try
                        {
                            ImageEffect(effects[i].GetType()).Invoke(effects[i], new object[] { source, dest });
                        }
                        catch (TargetInvocationException e)
                        {
                            Debug.LogException(e.InnerException);
                        }
                        RenderTexture.ReleaseTemporary(source);
                        source = dest;
                    }
                }
                foreach (MonoBehaviour s in scripts)
                {
                    Engine.Send(s, "OnPostRender");
                }
            }
            finally
            {
                current = previous;
            }
        }

        // A script's OnRenderImage(RenderTexture source, RenderTexture destination), private or not.
        private static MethodInfo ImageEffect(Type type)
        {
            MethodInfo found;
            if (_imageEffects.TryGetValue(type, out found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == "OnRenderImage" && m.GetParameters().Length == 2
                        && m.GetParameters().All(p => p.ParameterType == typeof(RenderTexture)));
            }
            _imageEffects[type] = found;
            return found;
        }
    }
}
