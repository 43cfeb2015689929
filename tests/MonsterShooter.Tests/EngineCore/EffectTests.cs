using EngineCore.Rendering.Effects;
using EngineCore.Rendering.Effects.Parameters;
using EngineCore.Rendering.Particles;
using EngineCore.Scene.Controllers;
using EngineCore.Scene.Nodes;
using JigLibX.Geometry;
using JigLibX.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace MonsterShooter.Tests.EngineCore
{
    /// <summary>
    /// A game effect with a time parameter, carried by an effect node as the resource manager
    /// hands it out (a copy of the loaded effect); particles, lights and rigid bodies of scene
    /// nodes.
    /// </summary>
    [Collection("Game")]
    public class EffectTests
    {
        private readonly GameFixture m_device;

        public EffectTests(GameFixture device)
        {
            m_device = device;
            if (device.HasEnded)
            {
                device.Start();
            }
        }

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

        [Fact]
        public void ParticlesSpawnWithinTheirSpawnRadius()
        {
            BoundingBox bounds = m_device.Do(() =>
            {
                ParticleEmitter emitter = new ParticleEmitter();
                emitter.Initialize(m_device.Game, new ParticleSettings { SpawnRadius = 2, MaxParticles = 200, TexturePath = "Textures/Particles/Particle.png",
                    SourceBlend = Blend.SourceAlpha, DestinationBlend = Blend.InverseSourceAlpha });
                emitter.ParticleSystem.Rotation = Quaternion.Identity;
                emitter.Burst(Vector3.Zero);
                return emitter.ParticleSystem.GetBoundingBox();
            });
            Assert.True(bounds.Min.X >= -2 && bounds.Min.Y >= -2 && bounds.Min.Z >= -2 && bounds.Max.X <= 2 && bounds.Max.Y <= 2 && bounds.Max.Z <= 2, bounds.ToString());
        }

        [Fact]
        public void LightWithoutColorShinesWhite()
        {
            LightNode light = new LightNode();
            Assert.Equal(Color.White, light.Color);
            Assert.Equal(Color.White.ToVector4(), light.ColorVector);
        }

        /// <summary>
        /// Gives the node a rigid body as EntityNode.InitPhysics does (rotation locked, the shape
        /// off the node's origin), in a physics system of its own; the running map makes its own
        /// current again on its next update.
        /// </summary>
        private Body AddRigidBody(INode node, bool immovable)
        {
            new PhysicsSystem();
            RigidBodyController controller = new RigidBodyController { CollisionShape = new Sphere(Vector3.UnitX, 0.5f),
                OffsetPosition = Vector3.UnitX, CanRotate = false, Immovable = immovable };
            controller.Initialize(m_device.Game, node);
            node.Controller = controller;
            return controller.RigidBody;
        }

        [Fact]
        public void RigidBodyKeepsATurnedNodeWhereItStands()
        {
            Vector3 position = m_device.Do(() =>
            {
                LightNode node = new LightNode { Position = new Vector3(10, 0, 0), Orientation = Matrix.CreateRotationY(MathHelper.PiOver2) };
                AddRigidBody(node, false);
                node.Update(0.0f, false);
                return node.Position;
            });
            Assert.True(Vector3.Distance(new Vector3(10, 0, 0), position) < 1e-4f, position.ToString());
        }

        [Fact]
        public void ImmovableRigidBodyIsNotMovedByGravity()
        {
            Vector3 moved = m_device.Do(() =>
            {
                Body body = AddRigidBody(new LightNode { Position = new Vector3(10, 0, 0) }, true);
                Vector3 start = body.Position;
                PhysicsSystem.CurrentPhysicsSystem.Integrate(1.0f);
                return body.Position - start;
            });
            Assert.Equal(Vector3.Zero, moved);
        }
    }
}
