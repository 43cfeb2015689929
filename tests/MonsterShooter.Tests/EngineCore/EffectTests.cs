using EngineCore.Rendering.Effects;
using EngineCore.Rendering.Effects.Parameters;
using EngineCore.Scene.Nodes;
using Xunit;

namespace MonsterShooter.Tests.EngineCore
{
    /// <summary>
    /// A game effect with a time parameter, carried by an effect node as the resource manager
    /// hands it out (a copy of the loaded effect).
    /// </summary>
    [Collection("Game")]
    public class EffectTests
    {
        [Fact]
        public void TimeParameterFinishesTheEffect()
        {
            GameEffect loaded = new GameEffect();
            loaded.Parameters.Add(new TimeEffectParameter { Name = "specularIntensity", Duration = 1 });
            EffectNode node = new EffectNode();
            node.GameEffect = loaded.Clone(null);

            node.Update(0.6f, false);
            Assert.False(node.NeedToDelete);

            node.Update(0.6f, false);
            Assert.True(node.NeedToDelete);
            // The next copy handed out starts from the beginning.
            Assert.False(node.GameEffect.Clone(null).NeedToDelete);
        }
    }
}
