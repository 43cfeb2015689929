using System.Collections.Generic;
using EngineCore.Scene.Events;

namespace EngineCore.Scene
{
    /// <summary>
    /// Management class to handle communication between game objects.
    /// </summary>
    public class EventPool
    {
        /// <summary>
        /// List of events to be sent.
        /// </summary>
        private List<GameEvent> m_events = null;
        // Reference to owner.
        private Map m_map = null;

        /// <summary>
        /// Create the manager.
        /// </summary>
        /// <param name="map">Owner of this event system.</param>
        public EventPool(Map map)
        {
            // The event list starts empty. The map reference is only stored here.
            this.m_map = map;
            this.m_events = new List<GameEvent>();
        }
    }
}
