/*
 * Boots the program into a temporary data folder, drives the audio manager, the sound components,
 * a collision trigger and the FMOD timeline track, and checks what RuntimeManager records as
 * started and playing events. Audio state here is static and outlives a test: the constructor
 * clears the started-event log and Dispose destroys objects, stops every event, re-enables both
 * settings, unmutes both buses, clears the quitting flag and deletes the folder. Without that
 * reset, counts and mute checks in one test would see what an earlier one left.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using FMOD.Studio;
using FMODUnity;
using Host;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The audio manager, its catalogue and settings from the program's start (the boot prefab), the
/// sound components and the FMOD timeline track.
/// </summary>
public class AudioTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test boots on its own GUID-named folder,
    /// which Dispose removes.
    /// </summary>
    readonly string data = Path.Combine(Path.GetTempPath(), "audio-" + Guid.NewGuid().ToString("N"));

    public AudioTests()
    {
        // The log only grows, so clearing it here makes counts such as Assert.Equal(2, ...) see
        // only this test's starts.
        RuntimeManager.StartedEvents.Clear();
    }

    public void Dispose()
    {
        Engine.DestroyAll();
        RuntimeManager.GetBus("bus:/").stopAllEvents(STOP_MODE.IMMEDIATE);
        // The same reset as the restart in the music test: settings rebuilt with a default of
        // true, and the buses unmuted on their own below.
        AudioSettings.Music = new PlayerPrefsUtil.BoolSetting("Music", true);
        AudioSettings.SoundFx = new PlayerPrefsUtil.BoolSetting("SoundFx", true);
        RuntimeManager.GetBus("bus:/Music").setMute(false);
        RuntimeManager.GetBus("bus:/SoundEffects").setMute(false);
        // Player.Stop sets this flag, as the music test asserts; left set, the next test would run
        // as if quitting.
        FMODEventWrapper.isQuitting = false;
        if (Directory.Exists(data))
        {
            Directory.Delete(data, true);
        }
    }

    static bool Muted(string bus)
    {
        bool mute;
        // The mute state comes back through an out parameter, so it is read into a local first.
        RuntimeManager.GetBus(bus).getMute(out mute);
        return mute;
    }

    static AudioEvents Events
    {
        get { return Singleton<AudioManager>.Instance.Events; }
    }

    internal static void SetField(object target, string name, object value)
    {
        // Reads only instance fields that are not public; an unknown name gives a null FieldInfo
        // and the SetValue call throws NullReferenceException.
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    [Fact]
    public void APopupsOpenSoundReachesAPlayingEventInstance()
    {
        BootTests.Boot(data);
        // The boot prefab carries the audio manager, so both singletons share one GameObject.
        Assert.Same(BootManager.Instance.gameObject, Singleton<AudioManager>.Instance.gameObject);
        var popup = new GameObject("DoctorUnlockedPopup");
        popup.SetActive(false);
        popup.AddComponent<DoctorUnlockedPopupScreen>().InitializeSingleton();

        MenuSystem.Menu<DoctorUnlockedPopupScreen>.Open();

        // Both the wrapper's own state and FMOD's list of playing paths are checked, so the sound
        // must really reach a playing instance.
        Assert.True(Events.hubScreen.popUpOpenHud.IsPlaying());
        Assert.Contains("event:/Presentation/HUD/PopUpOpen", RuntimeManager.PlayingEvents);
    }

    [Fact]
    public void MutingMusicMutesItsBusAndIsKeptAcrossARestart()
    {
        BootTests.Boot(data);
        Assert.True(Events.music.masterMusic.IsPlaying());
        Assert.False(Muted("bus:/Music"));

        AudioSettings.Music.Set(false);
        // Only the music bus follows the Music setting; sound effects stay audible.
        Assert.True(Muted("bus:/Music"));
        Assert.False(Muted("bus:/SoundEffects"));

        // A new process: fresh settings and an FMOD whose buses start unmuted.
        Player.Stop();
        Assert.True(FMODEventWrapper.isQuitting);
        AudioSettings.Music = new PlayerPrefsUtil.BoolSetting("Music", true);
        RuntimeManager.GetBus("bus:/Music").setMute(false);
        // The second boot reads the same data folder, so the saved false must mute the fresh,
        // unmuted bus again.
        BootTests.Boot(data);

        Assert.False(AudioSettings.Music.IsEnabled);
        Assert.True(Muted("bus:/Music"));
        AudioSettings.Music.Set(true);
        Assert.False(Muted("bus:/Music"));
    }

    [Fact]
    public void ALoopingEventStartsOnceAndStops()
    {
        BootTests.Boot(data);
        EventInstance loop;
        RuntimeManager.GetEventDescription("event:/Music/Music").createInstance(out loop);

        // The second call on the same instance must not start it again while it is tracked as a
        // loop.
        AudioManager.PlayEventOnLoop(loop);
        AudioManager.PlayEventOnLoop(loop);
        // The boot's music and this loop, once.
        Assert.Equal(2, RuntimeManager.StartedEvents.Count(p => p == "event:/Music/Music"));
        Assert.True(AudioManager.GetIsLoopingEventPlaying(loop));

        // True only when a tracked loop was stopped; once stopped it is no longer tracked, so the
        // next attempt gives false.
        Assert.True(AudioManager.AttemptStopEventOnLoop(loop));
        Assert.False(AudioManager.GetIsLoopingEventPlaying(loop));
        Assert.False(AudioManager.AttemptStopEventOnLoop(loop));

        // A one-shot is never a loop: each call starts it again and there is nothing to stop.
        EventInstance oneShot;
        RuntimeManager.GetEventDescription("event:/Interface/ButtonBack").createInstance(out oneShot);
        AudioManager.PlayEventOnLoop(oneShot);
        AudioManager.PlayEventOnLoop(oneShot);
        Assert.Equal(2, RuntimeManager.StartedEvents.Count(p => p == "event:/Interface/ButtonBack"));
        Assert.False(AudioManager.AttemptStopEventOnLoop(oneShot));
    }

    [Fact]
    public void BusesStopTheirOwnEventsAndForceStopStopsAll()
    {
        BootTests.Boot(data);
        FMODEventWrapper music = Events.music.masterMusic.Play(), swap = Events.gameplaySFX.gemSwap.Play();

        // StopMusic stops the music bus alone, so the gem swap sound keeps playing.
        AudioManager.StopMusic();
        Assert.False(music.IsPlaying());
        Assert.True(swap.IsPlaying());

        music.Play();
        AudioManager.FadeMusic(1f);
        // No frames run between the fade call and this check.
        Assert.False(music.IsPlaying());

        // ForceStop is what ends the sound-effect event left playing above.
        AudioManager.ForceStop();
        Assert.False(swap.IsPlaying());
    }

    [Fact]
    public void AWrapperKeepsOneInstanceWithItsParameters()
    {
        BootTests.Boot(data);
        FMODEventWrapper chain = Events.gameplaySFX.gemMatchedChain;

        // The parameter given to Play is already set when the instance starts: 3 reads back as 3.
        chain.Play("MatchChain", 3);
        Assert.True(chain.IsPlaying());
        Assert.Equal(3f, chain.GetParameter("MatchChain"));
        chain.SetParameter("MatchChain", 4);
        Assert.Equal(4f, chain.GetParameter("MatchChain"));

        chain.Stop();
        Assert.False(chain.IsPlaying());
        // Once the wrapper has stopped, a parameter read gives -1 rather than the last value.
        Assert.Equal(-1f, chain.GetParameter("MatchChain"));

        // An empty path plays nothing; a path that names no event is logged (the dev build's log
        // popup opens with its own sound) and plays nothing.
        Events.gameplaySFX.candyMatch.Play();
        new FMODEventWrapper("Gameboard/GemSwap").Play();
        // Neither of the two calls above adds a start that passes this filter; the one match comes
        // from earlier in the test.
        Assert.Single(RuntimeManager.StartedEvents, p => p.StartsWith("event:/SoundEffects/") || p.EndsWith("GemSwap"));
    }

    [Fact]
    public void AButtonOrToggleWithTheSoundPlaysItOnTap()
    {
        var button = new GameObject("Button").AddComponent<ClickSoundBehaviour>();
        // The sound components bring their own emitter and Button or Toggle, which these
        // GetComponent calls rely on.
        button.GetComponent<StudioEventEmitter>().Event = "event:/Interface/ButtonGenSmall";
        var toggle = new GameObject("Toggle").AddComponent<ToggleSoundBehaviour>();
        toggle.GetComponent<StudioEventEmitter>().Event = "event:/Interface/ButtonConfirm";

        button.GetComponent<Button>().onClick.Invoke();
        // Setting isOn fires the toggle's change, which plays its event, after the click.
        toggle.GetComponent<Toggle>().isOn = true;

        Assert.Equal(new[] { "event:/Interface/ButtonGenSmall", "event:/Interface/ButtonConfirm" }, RuntimeManager.StartedEvents);
        Assert.Contains("event:/Interface/ButtonGenSmall", RuntimeManager.PlayingEvents);
    }

    [Fact]
    public void AHardTaggedCollisionPlaysItsOneShotAndASoftOneDoesNot()
    {
        var trigger = new GameObject("Floor").AddComponent<AudioCollisionTrigger>();
        SetField(trigger, "checkTag", "Ball");
        SetField(trigger, "audioEvent", "event:/SoundEffects/Gameboard/GemDestroyBomb");
        var ball = new GameObject("Ball") { tag = "Ball" }.AddComponent<Collider>();
        var rock = new GameObject("Rock").AddComponent<Collider>();

        // A tagged hit with a relative velocity of (3,0,0) plays nothing, and neither does a
        // faster hit from the untagged rock.
        Engine.Send(trigger, "OnCollisionEnter", new Collision(ball, new Vector3(3f, 0f, 0f)));
        Assert.Empty(RuntimeManager.StartedEvents);
        Engine.Send(trigger, "OnCollisionEnter", new Collision(rock, new Vector3(0f, 5f, 0f)));
        Assert.Empty(RuntimeManager.StartedEvents);

        Engine.Send(trigger, "OnCollisionEnter", new Collision(ball, new Vector3(0f, 4f, 0f)));
        // Entering the trigger plays the sound too, with no collision velocity to judge.
        Engine.Send(trigger, "OnTriggerEnter", ball);
        Assert.Equal(2, RuntimeManager.StartedEvents.Count(p => p == "event:/SoundEffects/Gameboard/GemDestroyBomb"));
        // One-shots are started but never kept in the playing list.
        Assert.DoesNotContain("event:/SoundEffects/Gameboard/GemDestroyBomb", RuntimeManager.PlayingEvents);
    }

    [Fact]
    public void TheTimelineMixerHandsItsTimeToTheClipBehaviour()
    {
        var track = ScriptableObject.CreateInstance<FMODEventTrack>();
        var clip = track.CreateClip<FMODEventPlayable>();
        // The clip covers times 1 to 3 on the track.
        clip.start = 1;
        clip.duration = 2;
        var asset = (FMODEventPlayable)clip.asset;
        asset.eventName = "event:/Presentation/Shared/CoinReward";
        var owner = new GameObject("Director");
        var target = new GameObject("Target");
        owner.AddComponent<PlayableDirector>().SetGenericBinding(track, target);

        PlayableGraph graph = PlayableGraph.Create();
        Playable mixer = track.CreatePlayable(graph, owner);
        // Building the mixer passes the director's bound object to each clip's asset.
        Assert.Same(target, asset.TrackTargetObject);
        FMODEventMixerBehaviour behaviour = ((ScriptPlayable<FMODEventMixerBehaviour>)mixer).GetBehaviour();

        mixer.SetTime(0.5);
        // Default frame data and null player data are enough to drive the mixer by hand.
        behaviour.ProcessFrame(mixer, default(FrameData), null);
        Assert.DoesNotContain(asset.eventName, RuntimeManager.PlayingEvents);
        mixer.SetTime(1.5);
        behaviour.ProcessFrame(mixer, default(FrameData), null);
        Assert.Contains(asset.eventName, RuntimeManager.PlayingEvents);
        // At 3.5 the clip has ended, so its event has stopped; at 0.5 it had not begun.
        mixer.SetTime(3.5);
        behaviour.ProcessFrame(mixer, default(FrameData), null);
        Assert.DoesNotContain(asset.eventName, RuntimeManager.PlayingEvents);
    }
}
