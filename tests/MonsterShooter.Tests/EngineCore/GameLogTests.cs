/*
 * Checks that GameLog passes messages only at or above its level. A receiver that records each
 * message is added, and the finally block restores the static receivers and level so later tests
 * in the shared collection see the log as before.
 */
using System.Collections.Generic;
using EngineCore.Common;
using Xunit;

namespace MonsterShooter.Tests.EngineCore
{
    /// <summary>
    /// The game log passes a message on only at or above its level, as Program sets it (Error).
    /// </summary>
    [Collection("Game")]
    public class GameLogTests
    {
        private class ListReceiver : ILogReceiver
        {
            public readonly List<string> Lines = new List<string>();

            public void OnLog(LogLevel level, string message)
            {
                Lines.Add(message);
            }
        }

        [Fact]
        public void LevelFiltersMessages()
        {
            ListReceiver receiver = new ListReceiver();
            LogLevel previous = GameLog.LogLevel;
            GameLog.Receivers.Add(receiver);
            try
            {
                // At Error, the Information and Debug lines below it are dropped.
                GameLog.LogLevel = LogLevel.Error;
                GameLog.WriteLine(LogLevel.Information, "loading");
                GameLog.WriteLine(LogLevel.Debug, "frame");
                GameLog.WriteLine(LogLevel.Error, "broken");

                Assert.Equal(new[] { "broken" }, receiver.Lines);
            }
            finally
            {
                GameLog.Receivers.Remove(receiver);
                GameLog.LogLevel = previous;
            }
        }
    }
}
