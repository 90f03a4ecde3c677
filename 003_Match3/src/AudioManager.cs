/*
 * Holds the game's single persistent audio manager. It resolves the FMOD music, sound-effect and
 * master buses and builds the AudioEvents catalog on wake, then starts the master music on Start.
 * Muting and stopping act on whole buses, while the static helpers start, stop or query individual
 * EventInstance objects. The looping helpers check playback state first, so starting an event that
 * is already playing does not restart it.
 */
using UnityEngine;
using FMOD.Studio;
using FMODUnity;
using EventInstance = FMOD.Studio.EventInstance;
using RUNTIMEMANAGER = FMODUnity.RuntimeManager;

public class AudioManager : PersistentSingleton<AudioManager>
{
    public AudioEvents Events { get; private set; }

    /// <summary>
    /// Looked up once in OnAwake. "bus:/" is the FMOD root bus, so stopping it stops every event.
    /// </summary>
    private Bus musicBus, soundFxBus, masterBus;

    protected override void OnAwake() {
        musicBus = RUNTIMEMANAGER.GetBus("bus:/Music");
        soundFxBus = RUNTIMEMANAGER.GetBus("bus:/SoundEffects");
        masterBus = RUNTIMEMANAGER.GetBus("bus:/");
        Events = new AudioEvents();
    }

    /// <summary>
    /// Unity runs Awake before Start, so Events is already built here.
    /// </summary>
    protected void Start() {
        Events.music.masterMusic.Play();
    }

    /// <summary>
    /// Stops every event under the root bus, both music and effects. Passing false lets the events
    /// fade out instead of cutting off.
    /// </summary>
    public static void ForceStop( bool immediate = true ) {
        Singleton<AudioManager>.Instance.masterBus.stopAllEvents( immediate ? FMOD.Studio.STOP_MODE.IMMEDIATE : FMOD.Studio.STOP_MODE.ALLOWFADEOUT );
    }

    static void Mute( Bus bus, bool mute ) { bus.setMute( mute ); }

    public static void MuteSoundFx( bool mute ) { Mute( Instance.soundFxBus, mute ); }

    public static void MuteMusic( bool mute ) { Mute( Instance.musicBus, mute ); }

    public static void PlayMusic( AudioClip musicClip, bool loop ) {
        if( Instance != null ) {
        }
    }

    public static void FadeMusic( float fadeTime ) {
        if( Instance != null ) {
            Instance.musicBus.stopAllEvents( FMOD.Studio.STOP_MODE.ALLOWFADEOUT );
        }
    }

    public static void StopMusic() {
        if( Instance != null ) {
            Instance.musicBus.stopAllEvents( FMOD.Studio.STOP_MODE.IMMEDIATE );
        }
    }

    static void CheckInput( EventInstance evt ) {
        if( Instance == null )
            Debug.LogWarning( "Audio Manager not initialized - no audio will play!" );
    }

    public static EventDescription GetDescription( EventInstance evt ) {
        EventDescription d;
        evt.getDescription( out d );
        return d;
    }

    static bool IsOneShot( EventInstance evt ) {
        EventDescription d = GetDescription( evt );
        bool isOneShot;
        d.isOneshot( out isOneShot );
        return isOneShot;
    }

    //For simple oneshots with no parameters, meant to help supplement paths as opposed to events
    public static void PlayEventOnce( string path ) {
        RUNTIMEMANAGER.PlayOneShot( path );
    }
    
    /// <summary>
    /// Sets a static flag on FMODEventWrapper that is shared by every wrapper.
    /// </summary>
    public void OnApplicationQuit()
    {
        FMODEventWrapper.isQuitting = true;
    }

    public static void PlayEventOnce( EventInstance evt ) {
        CheckInput( evt );
        if( evt.isValid() ) {
            evt.start();
        }
    }

    //For looping events - LIKE AMBIENCE!
    public static bool GetIsLoopingEventPlaying( EventInstance evt ) {
        CheckInput( evt );
        bool playing = false;
        PLAYBACK_STATE state;
        if( evt.isValid() && !IsOneShot( evt ) ) {
            evt.getPlaybackState( out state );
            playing = ( state == PLAYBACK_STATE.PLAYING || state == PLAYBACK_STATE.STARTING );
        }
        return playing;
    }

    /// <summary>
    /// Stops the event only if it counts as looping and playing. The return value reports whether
    /// it did, and that stop is always immediate.
    /// </summary>
    public static bool AttemptStopEventOnLoop(EventInstance evt) {
        CheckInput( evt );
        bool wasPlaying = GetIsLoopingEventPlaying( evt );
        if (wasPlaying) {
            StopEventOnLoop(evt);
        }
        return wasPlaying;
    }

	static void StopEventOnLoop(EventInstance evt, bool immediate = true) {
		if( evt.isValid() ) {
			evt.stop( immediate ? FMOD.Studio.STOP_MODE.IMMEDIATE : FMOD.Studio.STOP_MODE.ALLOWFADEOUT );
		}
	}

	/// <summary>
	/// Because of the playing check, repeated calls while the loop is already running do nothing,
	/// so it is not restarted from the beginning.
	/// </summary>
	public static void PlayEventOnLoop(EventInstance evt) {
		CheckInput( evt );

		if( evt.isValid() && !GetIsLoopingEventPlaying( evt ) )
        {
			evt.start();
		}
	}
}
