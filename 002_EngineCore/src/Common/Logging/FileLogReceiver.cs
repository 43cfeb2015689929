using System;
using System.IO;

namespace EngineCore.Common.Logging
{
    /// <summary>
    /// Writes log messages to a text file, one timestamped line each.
    /// </summary>
    public class FileLogReceiver : ILogReceiver
    {
        private StreamWriter m_writer;
        private string m_errorLog;

        /// <summary>
        /// Opens (or creates) the file, with its folder; a failure is kept in ErrorLog.
        /// </summary>
        public FileLogReceiver(string path)
        {
            try
            {
                string directory = Path.GetDirectoryName(Path.GetFullPath(path));
                Directory.CreateDirectory(directory);
                m_writer = new StreamWriter(path, true);
            }
            catch (Exception ex)
            {
                m_writer = null;
                m_errorLog = "Can't open log file '" + path + "': " + ex.Message;
            }
        }

        /// <summary>
        /// True when the file is open for writing.
        /// </summary>
        public bool Opened
        {
            get { return m_writer != null; }
        }

        /// <summary>
        /// Why the file could not be opened.
        /// </summary>
        public string ErrorLog
        {
            get { return m_errorLog; }
        }

        /// <summary>
        /// Flushes and closes the file; later messages are ignored.
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                if (m_writer != null)
                {
                    m_writer.Close();
                    m_writer = null;
                }
            }
        }

        public void OnLog(LogLevel level, string message)
        {
            lock (this)
            {
                if (m_writer == null)
                    return;
                m_writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + LevelName(level) + "] " + message);
                m_writer.Flush();
            }
        }

        private static string LevelName(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Debug: return "Debug";
                case LogLevel.Info: return "Info";
                case LogLevel.Warning: return "Warning";
                case LogLevel.Error: return "Error";
                default: return "Critical";
            }
        }
    }
}
