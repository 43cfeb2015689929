/*
 * Supplies per-user folders for config, logs, saves and screenshots, placed under a vendor and app
 * subfolder of the documents root. Each property joins the base path with its own subfolder name
 * and creates that folder when it is missing. Callers therefore get an existing directory or an
 * exception.
 */
using System;
using System.IO;

namespace MonsterShooter.Gameplay.Common
{
    /// <summary>
    /// Вспомогательный класс по управлению путями юзера 
    /// </summary>
    public static class PathHelper
    {
        /// <summary>
        /// The root is the user's documents folder, not AppData (made when missing, as on Linux).
        /// </summary>
        private static string m_rootDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
        /// <summary>
        /// Static initializers run in textual order, so these two fields must stay above
        /// m_userDataDirectory. If they were moved below it, Path.Combine would receive null and
        /// throw when the class is first used.
        /// </summary>
        private static string m_vendorName = "Example Studio";
        private static string m_appName = "Alien Hallway";

        /// <summary>
        /// Директория игры в папке документов пользователя
        /// </summary>
        private static string m_userDataDirectory = Path.Combine(Path.Combine(m_rootDirectory, m_vendorName), m_appName);
        
        /// <summary>
        /// Directory.CreateDirectory also creates missing parents, so the vendor and app folders
        /// appear with whichever subfolder is requested first.
        /// </summary>
        public static string ConfigDirectory { get {
            string newPath = Path.Combine(m_userDataDirectory, "Config");
            if (!Directory.Exists(newPath)) Directory.CreateDirectory(newPath);

            return newPath;
            }
        }

        public static string LogsDirectory { get {
                string newPath = Path.Combine(m_userDataDirectory, "Logs");
                if (!Directory.Exists(newPath)) Directory.CreateDirectory(newPath);

                return newPath;
            }
        }

        public static string SavesDirectory { get {
                string newPath = Path.Combine(m_userDataDirectory, "Saves");
                if (!Directory.Exists(newPath)) Directory.CreateDirectory(newPath);

                return newPath;
            }
        }

        public static string ScreensDirectory { get {
                string newPath = Path.Combine(m_userDataDirectory, "Screens");
                if (!Directory.Exists(newPath)) Directory.CreateDirectory(newPath);  
                
                return newPath;
            }
        }
    }
}
