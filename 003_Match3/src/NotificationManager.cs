/*
 * Schedules local notifications when the app pauses and cancels them at startup and on every pause
 * change. Ids come from a counter that ClearNotifications resets. Only ids below maxId are
 * cancelled one by one, before the platform-wide clear.
 */
using System;
using UnityEngine;

public class NotificationManager : PersistentSingleton<NotificationManager>
{
	public static NotificationManager instance;
	private bool notificationsSet = false;
	private int nextId = 0;
	private int maxId = 10;

    protected override void OnAwake()
    {
        base.OnAwake();
    }
	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	private void Start()
	{
		ClearNotifications();
	}

	public int SendNotification(TimeSpan delay,string title,string message,Color32 bgColor)
	{
        // Ids count up from 0 after each clear, and a single pause schedules at most three of
        // them.
        var id = nextId;
	    nextId++;
        LocalNotification.SendNotification(id,delay,title,message,bgColor,false,false,false,"",null,"default");
	    return id;
	}

	void SetNotifications(bool shouldSet)
	{
	    Debug.Log("ClearNotifications");
		// Clearing first means a resume cancels everything pending and a pause replaces any
		// earlier schedule.
		ClearNotifications();

	    // notificationsSet blocks a second schedule until a resume resets it.
	    if (shouldSet && !notificationsSet)
	    {
            // While the tutorial is active, only the one-hour reminder to finish it is sent.
            if( !GameServerManager.Instance.GetGameStateApi(0).Tutorial.IsTutorialActive() )
            {
	            Debug.Log("SetNotifications");

                SendNotification(TimeSpan.FromDays(1),
                    string.Format(Loc.Get("NOTIFICATION_24HOUR_CALLBACK_TITLE")),
                    string.Format(Loc.Get("NOTIFICATION_24HOUR_CALLBACK")),
                    Color.gray
                );

                SendNotification(TimeSpan.FromDays(2),
                    string.Format(Loc.Get("NOTIFICATION_48HOUR_CALLBACK_TITLE")),
                    string.Format(Loc.Get("NOTIFICATION_48HOUR_CALLBACK")),
                    Color.gray
                );

                int energySeconds = Match3.EnergySystem.GetTimeInSecondsUntilMax();
                // A wait of zero or fewer seconds schedules no energy notification.
                if ( energySeconds > 0 )
                {
                    SendNotification(
                        TimeSpan.FromSeconds(energySeconds),
                        Loc.Get("LOCAL_NOTIFICATION_ENERGY_READY_TITLE"),
                        Loc.Get("LOCAL_NOTIFICATION_ENERGY_READY_DESC"),
                        Color.gray
                    );
                }
            }
            else
            {
                SendNotification(TimeSpan.FromHours(1),
                    string.Format(Loc.Get("NOTIFICATION_FINISH_TUTORIAL_CALLBACK_TITLE")),
                    string.Format(Loc.Get("NOTIFICATION_FINISH_TUTORIAL_CALLBACK")),
                    Color.gray
                );
            }

            notificationsSet = true;
        }
	    else if (!shouldSet && notificationsSet)
	    {
            notificationsSet = false;
	    }
	}

	void ClearNotifications()
	{
        for (int i=0; i < maxId; ++i)
        {
            LocalNotification.CancelNotification(i);
        }
        nextId = 0;
        LocalNotification.ClearNotifications();
	}

	void OnApplicationPause(bool pause)
	{
	    SetNotifications(pause);
	}
}
