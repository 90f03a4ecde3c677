/*
 * Stores persistent on/off preferences for music and sound effects and, on Start, wires each one
 * to mute or unmute the matching AudioManager bus. Each handler then fires once so the stored
 * preference is applied at launch.
 */
using UnityEngine;

public class AudioSettings : PersistentSingleton<AudioSettings> {

    public static PlayerPrefsUtil.BoolSetting Music = new PlayerPrefsUtil.BoolSetting( "Music", true );
    public static PlayerPrefsUtil.BoolSetting SoundFx = new PlayerPrefsUtil.BoolSetting( "SoundFx", true );
    // Use this for initialization
    void Start () {
        // The handler ignores isOn and reads IsEnabled instead, which leaves the bus muted
        // whenever the setting is off.
        Music.onValueChanged += delegate( bool isOn ) {
            AudioManager.MuteMusic( !Music.IsEnabled );
        };
        Music.FireCallbacks();

        SoundFx.onValueChanged += delegate( bool isOn ) {
            AudioManager.MuteSoundFx( !SoundFx.IsEnabled );
        };
        SoundFx.FireCallbacks();
    }
}
