// Stand-in for the FMOD Studio API (namespace FMOD.Studio: event descriptions, event instances and
// buses), which no registry serves. No sound and no bank. Handles are structs holding a reference
// to their state, as FMOD's hold a native pointer; a default, cleared or released handle is not
// valid, and calls on it return ERR_INVALID_HANDLE. Which paths exist is said in FMODUnity's
// RuntimeManager. An instance keeps its playback state (start: PLAYING, stop in either mode:
// STOPPED, as there is no fade-out to wait for) and its parameters (any name; one never set reads
// 0). With no sound there is no end: a started instance plays until it is stopped. release()
// destroys it at once (FMOD would wait for it to stop). A bus keeps its mute state; stopAllEvents
// stops the live instances routed through it. Called members only.
using System;
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE,
    }

    public enum PLAYBACK_STATE
    {
        STOPPED,
        STARTING,
        PLAYING,
    }

    /// <summary>What a bank would tell of one event or snapshot.</summary>
    internal sealed class EventModel
    {
        internal string path;
        internal bool oneshot;
    }

    internal sealed class InstanceState
    {
        internal EventModel description;
        internal PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        internal bool released;
        internal readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
    }

    internal sealed class BusState
    {
        internal string path;
        internal bool mute;

        /// <summary>"bus:/" routes every event; "bus:/SoundEffects" every event outside the music;
        /// "bus:/A/B" the events under "event:/A/B/".</summary>
        internal bool Routes(string eventPath)
        {
            string folder = path.Substring("bus:/".Length).TrimEnd('/');
            if (folder == "SoundEffects")
            {
                return eventPath.StartsWith("event:/", StringComparison.Ordinal) && !eventPath.StartsWith("event:/Music/", StringComparison.Ordinal);
            }
            return eventPath.StartsWith("event:/", StringComparison.Ordinal)
                && (folder.Length == 0 || eventPath.StartsWith("event:/" + folder + "/", StringComparison.Ordinal));
        }
    }

    /// <summary>The Studio system's state: the known events and buses, the live instances and the
    /// journal of every start.</summary>
    internal static class StudioSystem
    {
        internal static readonly Dictionary<string, EventModel> events = new Dictionary<string, EventModel>();
        internal static readonly Dictionary<string, BusState> buses = new Dictionary<string, BusState>();
        internal static readonly List<InstanceState> live = new List<InstanceState>();
        internal static readonly List<string> started = new List<string>();
    }

    public struct EventDescription
    {
        internal EventModel model;

        public bool isValid()
        {
            return model != null;
        }

        public RESULT isOneshot(out bool oneshot)
        {
            oneshot = model != null && model.oneshot;
            return model != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        /// <summary>No bank gives no spatial settings: no event is 3D.</summary>
        public RESULT is3D(out bool is3D)
        {
            is3D = false;
            return model != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT createInstance(out EventInstance instance)
        {
            instance = new EventInstance();
            if (model == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            instance.state = new InstanceState { description = model };
            StudioSystem.live.Add(instance.state);
            return RESULT.OK;
        }
    }

    public struct EventInstance
    {
        internal InstanceState state;

        public bool isValid()
        {
            return state != null && !state.released;
        }

        /// <summary>Starts the instance, or restarts it when it plays already.</summary>
        public RESULT start()
        {
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.state = PLAYBACK_STATE.PLAYING;
            StudioSystem.started.Add(state.description.path);
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.state = PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        public RESULT release()
        {
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.state = PLAYBACK_STATE.STOPPED;
            state.released = true;
            StudioSystem.live.Remove(state);
            return RESULT.OK;
        }

        public RESULT clearHandle()
        {
            state = null;
            return RESULT.OK;
        }

        public RESULT getDescription(out EventDescription description)
        {
            description = new EventDescription { model = isValid() ? state.description : null };
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE playbackState)
        {
            playbackState = isValid() ? state.state : PLAYBACK_STATE.STOPPED;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setParameterValue(string name, float value)
        {
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT getParameterValue(string name, out float value)
        {
            value = 0;
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.parameters.TryGetValue(name, out value);
            return RESULT.OK;
        }
    }

    public struct Bus
    {
        internal BusState state;

        public RESULT setMute(bool mute)
        {
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.mute = mute;
            return RESULT.OK;
        }

        /// <summary>Not called by the game; lets a test read what setMute kept.</summary>
        public RESULT getMute(out bool mute)
        {
            mute = state != null && state.mute;
            return state != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT stopAllEvents(STOP_MODE mode)
        {
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            foreach (InstanceState instance in StudioSystem.live)
            {
                if (state.Routes(instance.description.path))
                {
                    instance.state = PLAYBACK_STATE.STOPPED;
                }
            }
            return RESULT.OK;
        }
    }
}
