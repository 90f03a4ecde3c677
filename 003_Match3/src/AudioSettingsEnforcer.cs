/*
 * Mutes a Unity AudioSource on the same GameObject when the chosen sound-effect or music
 * preference is off. It reads the setting only once, in Start, so later changes do not reach this
 * source.
 */
using UnityEngine;

public class AudioSettingsEnforcer : MonoBehaviour {
	public enum AudioType {
        SoundFx,
        Music
    }

    [SerializeField]
    AudioType audioType;
    
    void Start () {
        AudioSource src = GetComponent<AudioSource>();
        // Objects without an AudioSource are left alone.
        if( src != null ) {
            PlayerPrefsUtil.BoolSetting audioSettings = null;

            switch( audioType ) {
                case AudioType.SoundFx:
                    audioSettings = AudioSettings.SoundFx;
                    break;
                case AudioType.Music:
                    audioSettings = AudioSettings.Music;
                    break;
                default:
                    break;
            }

            src.mute = !audioSettings.IsEnabled;
        }
    }
}
