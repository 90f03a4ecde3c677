/*
 * A handle to one FMOD event that can be serialized in the Inspector; it resolves its description
 * on first play and keeps at most one instance alive. Play creates or reuses that instance, and it
 * can run a callback between creation and start so parameters can be set first. Stop and the
 * parameter methods act only while the instance handle is valid.
 */
using System;
using UnityEngine;
using FMOD.Studio;
using FMODUnity;

[System.Serializable]
public class FMODEventWrapper
{
    [EventRef]
    public string Event = "";

    public bool AllowFadeout = false;

    public static bool isQuitting = false;

    private EventDescription _eventDescription;
    public EventDescription EventDescription { get { return _eventDescription; } }

    private EventInstance _eventInstance;
    public EventInstance EventInstance { get { return _eventInstance; } }
    
    public static void Destroy()
    {
    }

    public FMODEventWrapper(string eventName)
    {
        this.Event = eventName;
    }

    private void Lookup()
    {
        _eventDescription = RuntimeManager.GetEventDescription(this.Event);
    }

    public FMODEventWrapper Play()
    {
        return Play((Action)null);
    }

    /// <summary>
    /// An empty event path makes this a no-op. A failed lookup is logged and also returns without
    /// playing.
    /// </summary>
    private FMODEventWrapper Play(Action preStartCB)
    {
        if (string.IsNullOrEmpty(Event)) { return this; }

        // Look up the event when we first play it
        if (!EventDescription.isValid())
        {
            try
            {
                this.Lookup();
            }
            catch (EventNotFoundException e)
            {
                Debug.LogError(e);
                return this;
            }
        }

        bool isOneShot = false;
        // Snapshot paths skip the one-shot query, so they are always treated as reusable
        // instances.
        if (!Event.StartsWith("snapshot", StringComparison.OrdinalIgnoreCase))
        {
            EventDescription.isOneshot(out isOneShot);
        }
        EventDescription.is3D(out bool is3d);

        // A one-shot gets a fresh instance on each play and releases the old one; other events
        // keep and restart the same instance.
        if (isOneShot && EventInstance.isValid())
        {
            _eventInstance.release();
            _eventInstance.clearHandle();
        }

        // Create an instance of the event
        if (!EventInstance.isValid())
        {
            // this has to happen before preStart because we need to grab the eventInstance
            // so we can set the param before we start it playing.
            EventDescription.createInstance(out _eventInstance);
        }

        if (preStartCB != null)
        {
            preStartCB();
        }
        EventInstance.start();

        return this;
    }

    public void Stop()
    {
        if (EventInstance.isValid())
        {
            // AllowFadeout chooses between letting the event fade and cutting it off. The handle
            // is released and cleared either way, so the next Play creates a new instance.
            EventInstance.stop(AllowFadeout ? FMOD.Studio.STOP_MODE.ALLOWFADEOUT : FMOD.Studio.STOP_MODE.IMMEDIATE);
            _eventInstance.release();
            _eventInstance.clearHandle();
        }
    }

    public void Play(string name, float value)
    {
        // make sure we set the value before we play. 
        // FMOD might try to play the first frame without this
        Play(() =>
        {
            SetParameter(name, value);
        });
    }
    
    public void SetParameter(string name, float value)
    {
        if (EventInstance.isValid())
        {
            EventInstance.setParameterValue(name, value);
        }
    }

    public float GetParameter(string name)
    {
        // Returns -1 when no valid instance exists.
        float paramValue = -1;
        if (EventInstance.isValid())
        {
            EventInstance.getParameterValue(name, out paramValue);
        }

        return paramValue;
    }

    public bool IsPlaying()
    {
        if (EventInstance.isValid())
        {
            EventInstance.getPlaybackState(out var state);
            // Any state other than STOPPED counts as playing, including starting and stopping.
            return (state != FMOD.Studio.PLAYBACK_STATE.STOPPED);
        }
        else
        {
            return false;
        }
    }
}
