using System.Linq;
using Xunit;
using Xunit.Abstractions;

namespace MonsterShooter.Tests.Screens
{
    [Collection("Game")]
    public class SmokeTests
    {
        private readonly GameFixture m_game;
        private readonly ITestOutputHelper m_out;

        public SmokeTests(GameFixture game, ITestOutputHelper output)
        {
            m_game = game;
            m_out = output;
        }

        [Fact]
        public void Smoke()
        {
            m_out.WriteLine(m_game.Screen);
            m_game.StartToMenu();
            m_out.WriteLine(string.Join(",", m_game.Entered));
            m_game.Type("Ann");
            m_out.WriteLine(m_game.Do(() => string.Join("|", m_game.Shown().Select(c => c.GetType().Name + ":" + c.Text + ":" + c.AbsoluteRect))));
        }
    }
}
