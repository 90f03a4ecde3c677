// Stand-in for UnityEngine.Texture and Texture2D (images), which no registry serves. A renderer is
// not rebuilt: a texture holds its size and no pixels. A Texture2D asset is a JSON file
// {"$type": "Texture2D", "width": 64, "height": 64}. Called members only.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        [SerializeField]
        private int m_Width;
        [SerializeField]
        private int m_Height;

        public virtual int width
        {
            get { return m_Width; }
            set { throw new NotSupportedException("The size of a " + GetType().Name + " cannot be changed"); }
        }

        public virtual int height
        {
            get { return m_Height; }
            set { throw new NotSupportedException("The size of a " + GetType().Name + " cannot be changed"); }
        }

        internal void SetSize(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }
    }

    public class Texture2D : Texture
    {
        private Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            SetSize(width, height);
        }

        /// <summary>
        /// The render texture that the last ReadPixels copied from (null: the screen). No pixels are
        /// copied; this keeps where they would have come from.
        /// </summary>
        public RenderTexture pixelsReadFrom { get; private set; }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            pixelsReadFrom = RenderTexture.active;
        }

        public void Apply()
        {
        }
    }
}
