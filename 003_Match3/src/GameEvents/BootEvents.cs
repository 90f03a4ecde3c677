using UnityEngine;
using GameServer;
using static EventManager;

namespace GameEvents
{
    /**
	This event should be dispatched the first time the main scene loads
		**/
    public class BootStartedEvent : BaseEvent
    {
        /// <summary>
        /// Marker events carry no data; listeners tell them apart by type alone.
        /// </summary>
        public BootStartedEvent()
        {

        }
    }

    /**
	This event should be dispatched when the tuning has loaded if it is 
	being loaded remotely.
		**/
    public class TuningLoadedEvent : BaseEvent
    {
        public TuningLoadedEvent()
        {

        }
    }

    /**
	This event should be dispatched when the tuning has loaded if it is 
	being loaded remotely and the user is logged in.
		**/
    public class GameServerReadyEvent : BaseEvent
    {
        /// <summary>
        /// Also needs a logged-in user, unlike TuningLoadedEvent.
        /// </summary>
        public GameServerReadyEvent()
        {

        }
    }

    /**
	This event should be dispatched at the end of the boot process,
	when everything has loaded and we can start the game!
		**/
    public class BootCompleteEvent : BaseEvent
    {
        public BootCompleteEvent()
        {

        }
    }
}
