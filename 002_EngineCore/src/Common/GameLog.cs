using System;
using System.Collections.Generic;

namespace EngineCore.Common
{
    /// <summary>
    /// Logging hub: messages at or above the LogLevel threshold go to every registered receiver.
    /// </summary>
    public static class GameLog
    {
        private static readonly List<ILogReceiver> m_receivers = new List<ILogReceiver>();
        private static readonly object m_lock = new object();

        /// <summary>
        /// Lowest level that is passed on; Debug passes everything.
        /// </summary>
        public static LogLevel LogLevel { get; set; } = LogLevel.Debug;

        /// <summary>
        /// Registered receivers.
        /// </summary>
        public static IList<ILogReceiver> Receivers
        {
            get { return m_receivers; }
        }

        /// <summary>
        /// Sends the message to every receiver if its level passes the threshold. A failing
        /// receiver does not stop the others.
        /// </summary>
        public static void WriteLine(LogLevel level, string message)
        {
            if (Severity(level) < Severity(LogLevel))
                return;

            lock (m_lock)
            {
                foreach (ILogReceiver receiver in m_receivers.ToArray())
                {
                    try
                    {
                        receiver.OnLog(level, message);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Severity order Debug &lt; Info &lt; Warning &lt; Error &lt; Critical (the enum values
        /// put Debug last).
        /// </summary>
        private static int Severity(LogLevel level)
        {
            return level == LogLevel.Debug ? 0 : (int)level;
        }
    }
}
