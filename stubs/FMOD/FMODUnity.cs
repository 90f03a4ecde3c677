// Stand-in for FMOD's Unity integration (namespace FMODUnity: RuntimeManager, StudioEventEmitter,
// [EventRef], EventNotFoundException), which no registry serves. No sound and no bank, so these
// rules say what a bank would:
// - every path that starts with "event:/" or "snapshot:/" names an event; any other path throws
//   EventNotFoundException;
// - events under "event:/Music/" and all snapshots loop (isOneshot is false); every other event is
//   a one-shot; no event is 3D;
// - every path that starts with "bus:/" names a bus (any other path throws ArgumentException);
//   "bus:/" is the master bus and routes every event, "bus:/SoundEffects" every event outside
//   "event:/Music/", "bus:/A/B" the events under "event:/A/B/" (so "bus:/Music" the music).
// For tests, RuntimeManager.StartedEvents is the journal of every start (event paths, in order) and
// PlayingEvents the paths of the live instances that play now. Called members only.
using System;
using System.Collections.Generic;
using System.Linq;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeManager
    {
        /// <summary>Not in FMOD: the path of every instance started, in order (a test may clear it).</summary>
        public static List<string> StartedEvents
        {
            get { return StudioSystem.started; }
        }

        /// <summary>Not in FMOD: the paths of the live (not released) instances that play now.</summary>
        public static IEnumerable<string> PlayingEvents
        {
            get { return StudioSystem.live.Where(i => i.state == PLAYBACK_STATE.PLAYING).Select(i => i.description.path).ToList(); }
        }

        public static EventDescription GetEventDescription(string path)
        {
            EventModel model;
            if (path == null || !StudioSystem.events.TryGetValue(path, out model))
            {
                bool snapshot = path != null && path.StartsWith("snapshot:/", StringComparison.Ordinal);
                if (path == null || !snapshot && !path.StartsWith("event:/", StringComparison.Ordinal))
                {
                    throw new EventNotFoundException(path);
                }
                model = new EventModel { path = path, oneshot = !snapshot && !path.StartsWith("event:/Music/", StringComparison.Ordinal) };
                StudioSystem.events[path] = model;
            }
            return new EventDescription { model = model };
        }

        public static Bus GetBus(string path)
        {
            BusState state;
            if (path == null || !path.StartsWith("bus:/", StringComparison.Ordinal))
            {
                throw new ArgumentException("[FMOD] Bus not found: " + path);
            }
            if (!StudioSystem.buses.TryGetValue(path, out state))
            {
                state = new BusState { path = path };
                StudioSystem.buses[path] = state;
            }
            return new Bus { state = state };
        }

        /// <summary>Starts a new instance and releases it; a path that names no event logs a warning.</summary>
        public static void PlayOneShot(string path, Vector3 position = default(Vector3))
        {
            EventDescription description;
            try
            {
                description = GetEventDescription(path);
            }
            catch (EventNotFoundException)
            {
                UnityEngine.Debug.LogWarning("[FMOD] Event not found: " + path);
                return;
            }
            EventInstance instance;
            description.createInstance(out instance);
            instance.start();
            instance.release();
        }
    }

    public class EventNotFoundException : Exception
    {
        public EventNotFoundException(string path) : base("[FMOD] Event not found: " + path) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EventRefAttribute : PropertyAttribute { }

    /// <summary>Plays its Event when asked; a one-shot replays on a new instance, a looping event
    /// restarts its own. Its instance is stopped and released when the emitter is destroyed.</summary>
    public class StudioEventEmitter : MonoBehaviour
    {
        [EventRef]
        public string Event = "";

        private EventInstance instance;

        public void Play()
        {
            if (string.IsNullOrEmpty(Event))
            {
                return;
            }
            EventDescription description = RuntimeManager.GetEventDescription(Event);
            bool oneshot;
            description.isOneshot(out oneshot);
            if (oneshot && instance.isValid())
            {
                instance.release();
            }
            if (!instance.isValid())
            {
                description.createInstance(out instance);
            }
            instance.start();
        }

        private void OnDestroy()
        {
            instance.stop(STOP_MODE.IMMEDIATE);
            instance.release();
            instance.clearHandle();
        }
    }
}
