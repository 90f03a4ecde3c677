// Stand-in for Unity's renderers and sprites (Renderer, SpriteRenderer, LineRenderer, Sprite,
// Bounds), which no registry serves. Nothing is drawn: a renderer keeps its materials, sorting
// order, sprite and colour in serialized fields, so that a view sets them and a clone keeps them.
// A Sprite is a rectangle of a texture with a pivot and a pixels-per-unit scale, which gives a
// SpriteRenderer its world bounds. A Sprite asset is a JSON file {"$type": "Sprite", "rect":
// {"x": 0, "y": 0, "width": 128, "height": 128}, "pivot": {"x": 0.5, "y": 0.5}, "pixelsPerUnit":
// 100} (pivot as a fraction of the rect). Called members only.
using System.Linq;

namespace UnityEngine
{
    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
    }

    public sealed class Sprite : Object
    {
        [SerializeField]
        private Texture2D m_Texture;
        [SerializeField]
        private Rect m_Rect;
        [SerializeField]
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField]
        private float m_PixelsPerUnit = 100f;

        private Sprite()
        {
        }

        /// <summary>A sprite of a rectangle of the texture; pivot is a fraction of the rectangle.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { m_Texture = texture, m_Rect = rect, m_Pivot = pivot, m_PixelsPerUnit = pixelsPerUnit };
        }

        public Texture2D texture
        {
            get { return m_Texture; }
        }

        public Rect rect
        {
            get { return m_Rect; }
        }

        // The sprite's rectangle in its own space, in world units, centred on the pivot.
        internal Vector3[] LocalCorners()
        {
            float w = m_Rect.width / m_PixelsPerUnit, h = m_Rect.height / m_PixelsPerUnit;
            float x0 = -m_Pivot.x * w, y0 = -m_Pivot.y * h;
            return new[] { new Vector3(x0, y0), new Vector3(x0 + w, y0), new Vector3(x0, y0 + h), new Vector3(x0 + w, y0 + h) };
        }
    }

    public class Renderer : Component
    {
        [SerializeField]
        private Material[] m_Materials = new Material[0];
        [SerializeField]
        private int m_SortingOrder;
        private bool _materialInstanced;

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }

        /// <summary>
        /// The renderer's own copy of its first material, made on first use, as in Unity, so that
        /// changing it leaves the shared material alone; null when it has none.
        /// </summary>
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0 || m_Materials[0] == null)
                {
                    return null;
                }
                if (!_materialInstanced)
                {
                    Material instance = m_Materials[0].Copy();
                    instance.name = m_Materials[0].name + " (Instance)";
                    m_Materials[0] = instance;
                    _materialInstanced = true;
                }
                return m_Materials[0];
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField]
        private Sprite m_Sprite;
        [SerializeField]
        private Color m_Color = Color.white;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        /// <summary>The world-space box around the sprite as its transform places it.</summary>
        public Bounds bounds
        {
            get
            {
                if (m_Sprite == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Vector3[] corners = m_Sprite.LocalCorners().Select(c => transform.TransformPoint(c)).ToArray();
                var min = new Vector3(corners.Min(c => c.x), corners.Min(c => c.y), corners.Min(c => c.z));
                var max = new Vector3(corners.Max(c => c.x), corners.Max(c => c.y), corners.Max(c => c.z));
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public class LineRenderer : Renderer
    {
    }
}
