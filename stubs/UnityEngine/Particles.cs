// Stand-in for UnityEngine.ParticleSystem, which no registry serves. No particle is simulated: a
// system plays from Play for its duration in game time, or until its object goes inactive; a
// looping one plays on. A view may set {"duration": 2, "looping": false}. Called members only,
// with isPlaying to read back a Play.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [SerializeField]
        private float m_Duration = 5f;
        [SerializeField]
        private bool m_Looping = true;
        private bool _played;
        private float _startedAt;

        /// <summary>Plays this system and, with withChildren, those below it; one on an inactive object does not play.</summary>
        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
            {
                if (ps.gameObject.activeInHierarchy && !ps.isPlaying)
                {
                    ps._played = true;
                    ps._startedAt = Time.time;
                }
            }
        }

        public bool isPlaying
        {
            get { return _played && gameObject.activeInHierarchy && (m_Looping || Time.time - _startedAt < m_Duration); }
        }
    }
}
