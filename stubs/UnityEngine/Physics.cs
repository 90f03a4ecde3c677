// Stand-in for Unity's colliders and physics queries (Collider, Collision, Collider2D,
// BoxCollider2D, Collision2D, RaycastHit2D, Physics2D), which no registry serves. No body moves:
// Physics2D.Raycast tests the ray (or, with a zero direction, the point) against the boxes of the
// enabled BoxCollider2Ds on active objects, in world space through their transforms; as with Unity's
// default layer mask, the "Ignore Raycast" layer (2) is skipped, and a ray that starts inside a box
// hits it at distance 0. Contact messages (OnCollisionEnter, ...) are sent only by whoever
// simulates a contact, e.g. a test through Engine.Send. Called members only.

namespace UnityEngine
{
    public class Collider : Component
    {
    }

    /// <summary>A 3D contact, as handed to OnCollisionEnter.</summary>
    public class Collision
    {
        public Collision(Collider collider, Vector3 relativeVelocity)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
        }

        /// <summary>The other object's collider.</summary>
        public Collider collider { get; private set; }

        public Vector3 relativeVelocity { get; private set; }
    }

    public class Collider2D : Behaviour
    {
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField]
        private Vector2 m_Size = Vector2.one;
        [SerializeField]
        private Vector2 m_Offset;

        /// <summary>The box's size in the object's own space (scaled by its transform).</summary>
        public Vector2 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        /// <summary>The box's centre in the object's own space.</summary>
        public Vector2 offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }

        // Where a world ray (direction normalized, or zero for a point) first meets the box.
        internal bool Intersect(Vector2 origin, Vector2 direction, out float distance)
        {
            distance = 0f;
            Vector2 o = transform.InverseTransformPoint(origin);
            Vector2 d = (Vector2)transform.InverseTransformPoint(origin + direction) - o;
            Vector2 min = m_Offset - m_Size * 0.5f, max = m_Offset + m_Size * 0.5f;
            float tMin = 0f, tMax = float.PositiveInfinity;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y;
                float lo = axis == 0 ? min.x : min.y, hi = axis == 0 ? max.x : max.y;
                if (Mathf.Abs(da) < 1e-9f)
                {
                    if (oa < lo || oa > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                tMin = Mathf.Max(tMin, Mathf.Min(t1, t2));
                tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
                if (tMin > tMax)
                {
                    return false;
                }
            }
            distance = tMin;
            return true;
        }
    }

    public class Collision2D
    {
    }

    public struct RaycastHit2D
    {
        internal RaycastHit2D(Collider2D collider) : this()
        {
            this.collider = collider;
        }

        /// <summary>The collider hit; null when nothing was.</summary>
        public Collider2D collider { get; private set; }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }
    }

    public static class Physics2D
    {
        private const int IgnoreRaycastLayer = 2;

        /// <summary>The nearest collider along the ray; a zero direction tests the origin point.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            Vector2 dir = direction.normalized;
            BoxCollider2D nearest = null;
            float nearestDistance = float.PositiveInfinity;
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy || go.layer == IgnoreRaycastLayer)
                {
                    continue;
                }
                foreach (BoxCollider2D box in go.GetComponents<BoxCollider2D>())
                {
                    float distance;
                    if (box.enabled && box.Intersect(origin, dir, out distance) && distance < nearestDistance)
                    {
                        nearest = box;
                        nearestDistance = distance;
                    }
                }
            }
            return new RaycastHit2D(nearest);
        }
    }
}
