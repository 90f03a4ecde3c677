/*
 * Routes events to listeners by their exact runtime type. AddListener wraps each typed delegate in
 * an untyped one and keeps the wrapper's handle in delegateLookup, keyed by the original delegate.
 * It also combines the wrapper into one multicast delegate per event type in delegates. Raise
 * looks up that multicast and calls it synchronously, passing the optional target through.
 * WaitForEvent gives a coroutine that holds a temporary handler until a matching event arrives or
 * a termination test passes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Archon.SwissArmyLib.Utils;
using Archon.SwissArmyLib.Coroutines;

// This is a stateful event manager, which means events raised before delegates are added will be lost.
public static class EventManager
{
    public class BaseEvent { }
    
    /// <summary>
    /// AddListener returns one of these, holding a single wrapper and its event type. The per-type
    /// entries in delegates are separate instances of this class that hold the combined multicast.
    /// </summary>
    public class EventListenerHandle
    {
        public EventDelegate del;
        public Type type;

        public EventListenerHandle(EventDelegate _del, Type _type)
        {
            del = _del;
            type = _type;
        }

        public void Remove()
        {
            EventManager.RemoveListener(del, type);
            // The lookup entry goes too, so the same delegate can be added again.
            foreach (var entry in delegateLookup)
            {
                // This matches by reference, so only handles returned by AddListener are found.
                if (entry.Value == this)
                {
                    delegateLookup.Remove(entry.Key);
                    // The loop stops right after the removal, because enumerating a Dictionary
                    // after it has changed throws.
                    break;
                }
            }
        }
    }

    public delegate void EventDelegate(BaseEvent e, object target);

    public delegate void EventDelegate<in T>(T e, object target) where T : BaseEvent;

    private static Dictionary<Type, EventListenerHandle> delegates 
        = new Dictionary<Type, EventListenerHandle>();

    private static Dictionary<Delegate, EventListenerHandle> delegateLookup 
        = new Dictionary<Delegate, EventListenerHandle>();

    public static EventListenerHandle AddListener<T>(EventDelegate<T> del) where T : BaseEvent
    {
        EventListenerHandle internalDelegate;

        // An equal delegate (same method and target) gets its existing handle back, so adding it
        // twice does not subscribe it twice.
        if (delegateLookup.TryGetValue(del, out internalDelegate))
            return internalDelegate;

        // Wraps the typed delegate with a BaseEvent parameter delegate.
        internalDelegate = new EventListenerHandle(delegate (BaseEvent e, object t) { del((T) e, t); }, typeof(T));
        delegateLookup[del] = internalDelegate;

        if (delegates.TryGetValue(typeof(T), out var tempDel))
        {
            tempDel.del += internalDelegate.del;
            delegates[typeof(T)] = tempDel;
        }
        else
        {
            // A new handle is stored rather than internalDelegate itself, so later += and -= on
            // this entry never change the handle a caller holds.
            delegates[typeof(T)] = new EventListenerHandle(internalDelegate.del, typeof(T));
        }

        return internalDelegate;
    }

    private static void RemoveListener(EventDelegate internalDelegate, Type type)
    {
        if (delegates.TryGetValue(type, out var tempDel))
        {
            // Once the last wrapper is gone the type entry is dropped, and Raise then finds
            // nothing for that type.
            tempDel.del -= internalDelegate;
            if (tempDel.del == null)
            {
                delegates.Remove(type);
            }
            else
            {
                delegates[type].del = tempDel.del;
            }
        }
    }

    public static void RemoveListener<T>(EventDelegate<T> del) where T : BaseEvent
    {
        EventListenerHandle internalDelegate;
        if (delegateLookup.TryGetValue(del, out internalDelegate))
        {
            RemoveListener(internalDelegate.del, internalDelegate.type);
            delegateLookup.Remove(del);
        }
    }

    /// <summary>
    /// There is no base-type lookup, so an event of a subclass never reaches listeners of its base
    /// type. A listener that throws stops the later ones in the multicast.
    /// </summary>
    public static void Raise(BaseEvent e, object target = null)
    {
        if (delegates.TryGetValue(e.GetType(), out var del))
        {
            del.del(e, target);
        }
    }

    public static IEnumerator WaitForEvent<T>(Func<bool> terminateWhenTrueFn = null, Func<T, object, bool> onEventFn = null) where T : BaseEvent
    {
        var waiting = true;
        // Each call creates a fresh handler, so each wait owns its own subscription.
        EventDelegate<T> handler = (e, target) =>
        {
            if (onEventFn != null)
            {
                if (onEventFn(e, target))
                {
                    waiting = false;
                }
            } else
            {
                waiting = false;
            }
        };

        var terminateFnIsNull = terminateWhenTrueFn == null;
        
        AddListener(handler);

        // Waiting continues until the handler clears waiting or terminateWhenTrueFn returns true;
        // with no termination test, only an event ends it.
        yield return BetterCoroutines.WaitWhile(() => waiting
            && (terminateFnIsNull || !terminateWhenTrueFn()));

        RemoveListener(handler);
    }
}
