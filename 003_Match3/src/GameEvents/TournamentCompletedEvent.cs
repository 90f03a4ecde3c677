/*
 * Event with no data, raised when a tournament has completed.
 */
using UnityEngine;
using GameServer;
using static EventManager;

namespace GameEvents
{
    public class TournamentCompletedEvent : BaseEvent
    {
        public TournamentCompletedEvent()
        {

        }
    }
}
