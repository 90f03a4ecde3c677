using UnityEngine;
using GameServer;
using static EventManager;

namespace GameEvents
{
    /** Fires when the app gets paused/resumed (by HomeButtonWatcher/other). */
    public class ApplicationPaused : BaseEvent
    {
        /** Props **/
        public bool paused { get; private set; }
        /// <summary>
        /// Passed through exactly as the dispatcher gives it; this class does no conversion or
        /// check.
        /// </summary>
        public float timeSinceStateChange { get; private set; }

        /// <summary>
        /// Values are fixed at construction, and the private setters keep listeners from changing
        /// them.
        /// </summary>
        public ApplicationPaused(bool paused, float timeSinceStateChange)
        {
            this.paused = paused;
            this.timeSinceStateChange = timeSinceStateChange;
        }
    }

    /** Fires when the app gets focused/unfocused. */
    public class ApplicationFocused : BaseEvent
    {
        /** Props **/
        public bool focused { get; private set; }

        public ApplicationFocused(bool focused)
        {
            this.focused = focused;
        }
    }
}
