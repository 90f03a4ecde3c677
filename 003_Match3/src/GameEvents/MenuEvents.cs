/*
 * Event types for the menu system: one asks it to hide, the other asks it to show a screen picked
 * by name.
 */
using UnityEngine;
using GameServer;
using static EventManager;

namespace GameEvents
{
    public class MenuSystemHideEvent : BaseEvent
    {
        public MenuSystemHideEvent()
        {

        }
    }

    public class MenuSystemShowScreenEvent : BaseEvent
    {
        public string screenName;

        public MenuSystemShowScreenEvent(string screenName)
        {
            this.screenName = screenName;
        }
    }
}
