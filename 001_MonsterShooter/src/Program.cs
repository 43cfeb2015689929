/*
 * Starts the game process. Main checks the command-line arguments and exits with a message if they
 * don't match. It also exits if another process with a matching name is running. After that it
 * sets error-level logging to a file, runs the game and shows and logs any exception thrown from
 * Run, then closes the log.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using EngineCore.Common;
using EngineCore.Common.Logging;

using SteamWrapper;
using System.Diagnostics;
using MonsterShooter.Gameplay.Common;
using System.IO;

namespace MonsterShooter
{
    static class Program
    {
        /// <summary>
        /// The match is by substring: any other process whose name contains the given name counts,
        /// and only the current process is excluded by its Id.
        /// </summary>
        public static bool IsProcessOpen(string name)
        {
            foreach (Process clsProcess in Process.GetProcesses())
            {
                if (clsProcess.ProcessName.Contains(name))
                {
                    if (clsProcess.Id != Process.GetCurrentProcess().Id)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main(string[] args)
        {
            // The arguments must be exactly three, the first must be "Preloader" and the third "0"
            // or "1"; the second is not checked.
            if (args.Length != 3)
            {
                MessageBox.Show("Please, use Preloader.exe");
                return;
            }
            if (args[2] != "0" && args[2] != "1")
            {
                MessageBox.Show("Please, use Preloader.exe");
                return;
            }
            if (args[0] != "Preloader")
            {
                MessageBox.Show("Please, use Preloader.exe");
                return;
            }

            if (IsProcessOpen(Process.GetCurrentProcess().ProcessName))
            {
                System.Windows.Forms.MessageBox.Show("Game is already run");
                return;
            }

            GameLog.LogLevel = LogLevel.Error;
            
            FileLogReceiver fileReceiver;
            string pathToLog = Path.Combine(PathHelper.LogsDirectory, "Log.log");
            
            fileReceiver = new FileLogReceiver(pathToLog);
            // A failed open only shows the receiver's error; the receiver is still added and the
            // game still runs.
            if (!fileReceiver.Opened)
            {
                System.Windows.Forms.MessageBox.Show(fileReceiver.ErrorLog);
            }
            GameLog.Receivers.Add(fileReceiver);

            using (MonsterShooterGame game = new MonsterShooterGame())
            {
                // Only exceptions from Run are caught here; the using block disposes the game
                // before the log file is closed.
                try
                {
                    game.Run();
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show(e.ToString());
                    GameLog.WriteLine(LogLevel.Error, e.ToString());
                }
            }
            fileReceiver.Close();
        }
    }
}
