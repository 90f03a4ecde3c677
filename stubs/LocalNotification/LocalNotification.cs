// Stand-in for LocalNotification (the Android plug-in that schedules the system's local
// notifications), which no registry serves. No notification is shown: what was scheduled stays in
// Pending until it is cancelled by id or cleared, and every request is kept, in order, so that a
// test can read back what the game asked for. Called members only.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotification
{
    /// <summary>One SendNotification call, with its arguments.</summary>
    public class Notification
    {
        public int Id;
        public TimeSpan Delay;
        public string Title;
        public string Message;
        public Color BgColor;
        public bool Sound;
        public bool Vibrate;
        public bool Lights;
        public string BigIcon;
        public string SoundName;
        public string Channel;
    }

    private static readonly List<Notification> sent = new List<Notification>();
    private static readonly List<Notification> pending = new List<Notification>();
    private static readonly List<int> cancelled = new List<int>();

    /// <summary>Every notification scheduled so far, in order.</summary>
    public static Notification[] Sent
    {
        get { return sent.ToArray(); }
    }

    /// <summary>The notifications still scheduled (neither cancelled nor cleared).</summary>
    public static Notification[] Pending
    {
        get { return pending.ToArray(); }
    }

    /// <summary>Every id passed to CancelNotification, in order.</summary>
    public static int[] Cancelled
    {
        get { return cancelled.ToArray(); }
    }

    /// <summary>How many times ClearNotifications was called.</summary>
    public static int ClearCount { get; private set; }

    // The game passes a Color32, which converts to Color as in Unity.
    public static void SendNotification(int id, TimeSpan delay, string title, string message, Color bgColor,
        bool sound, bool vibrate, bool lights, string bigIcon, string soundName, string channel)
    {
        var notification = new Notification
        {
            Id = id, Delay = delay, Title = title, Message = message, BgColor = bgColor, Sound = sound,
            Vibrate = vibrate, Lights = lights, BigIcon = bigIcon, SoundName = soundName, Channel = channel
        };
        pending.RemoveAll(n => n.Id == id);
        pending.Add(notification);
        sent.Add(notification);
    }

    public static void CancelNotification(int id)
    {
        cancelled.Add(id);
        pending.RemoveAll(n => n.Id == id);
    }

    public static void ClearNotifications()
    {
        ClearCount++;
        pending.Clear();
    }
}
