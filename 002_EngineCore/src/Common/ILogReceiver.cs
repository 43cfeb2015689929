/*
 * Declares a callback that receives each log message with its severity level.
 */
namespace EngineCore.Common {
    public interface ILogReceiver {
        void OnLog(LogLevel level, string message);
    }
}
