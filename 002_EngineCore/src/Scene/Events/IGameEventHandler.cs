namespace EngineCore.Scene.Events
{
    /// <summary>
    /// Abstract interface to be implemented by any object that wants to register to 
    /// the event system.
    /// </summary>
    public abstract class IGameEventHandler
    {
        /// <summary>
        /// Event callback.
        /// </summary>
        /// <param name="type">Event type.</param>
        /// <param name="data">Opaque data sent with the event.</param>
        /// <returns>True if message was accepted, false otherwise.</returns>
        public abstract bool OnEvent(int type, object data);
    }
}
