// Stand-in for UnityEngine.AudioClip and AudioSource (the engine's own sound, beside FMOD), which
// no registry serves. No sound is made: a source keeps its clip and mute flag, and plays for its
// clip's length in unscaled time. A clip asset is a JSON file {"$type": "AudioClip", "length": 1.5}
// (seconds). Called members only, with isPlaying to read back a Play.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        [SerializeField]
        private float m_Length = 0f; // set by assets

        private AudioClip()
        {
        }

        /// <summary>Seconds.</summary>
        public float length
        {
            get { return m_Length; }
        }
    }

    public class AudioSource : Behaviour
    {
        [SerializeField]
        private AudioClip m_Clip;
        [SerializeField]
        private bool m_Mute;
        private AudioClip _playing;
        private float _startedAt;

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        public bool mute
        {
            get { return m_Mute; }
            set { m_Mute = value; }
        }

        /// <summary>Plays the clip from its start; a disabled source plays nothing, as in Unity.</summary>
        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            _playing = m_Clip;
            _startedAt = Time.unscaledTime;
        }

        public bool isPlaying
        {
            get { return _playing != null && isActiveAndEnabled && Time.unscaledTime - _startedAt <= _playing.length; }
        }
    }
}
