using System;

namespace EngineCore.Scene.Events
{
    /// <summary>
    /// Structure to be used by the event system.
    /// </summary>
    public class GameEvent
    {
        /// <summary>
        /// Type of the event.
        /// </summary>
        public int Type
        {
            // Type is a plain integer whose meaning is agreed between sender and handler.
            get;
            set;
        }

        /// <summary>
        /// Event data as opaque structure.
        /// </summary>
        public Object Tag
        {
            // Tag carries untyped data, so the receiver must cast it to the type it expects.
            get;
            set;
        }

        /// <summary>
        /// Object that originated this event.
        /// </summary>
        public IGameEventHandler Sender
        {
            get;
            set;
        }

        /// <summary>
        /// Object that receives is event.
        /// </summary>
        public IGameEventHandler Target
        {
            get;
            set;
        }
    }
}
