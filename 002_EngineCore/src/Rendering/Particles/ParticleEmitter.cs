/*
 * Drives one BillboardParticleSystem, which Initialize creates. Emit is called each frame and adds
 * one particle at a position whenever the accumulated time passes a randomized interval,
 * optionally only inside a spawn time window. Burst adds MaxParticles particles at once. Dispose
 * releases the system and sets it to null, so Emit, Burst and Draw then do nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Common;
using EngineCore.Common.Cameras;
using EngineCore.Rendering.Particles.Billboards;
namespace EngineCore.Rendering.Particles
{
    public class ParticleEmitter
    {
        private float      m_currentSpawnTime;
        private float      m_currentSpawnInterval;
        public BillboardParticleSystem ParticleSystem;
        public float       CurrentTime;
        public void Initialize(Microsoft.Xna.Framework.Game game, ParticleSettings settings)
        {
            ParticleSystem = new BillboardParticleSystem();
            ParticleSystem.Initialize(game, settings);
            
            CurrentTime = 0;
            
            m_currentSpawnTime = 0;
            // NextDouble is in [0,1), so with SpawnInterval 0.5 and randomness 0.2 the interval
            // falls between 0.5 and 0.7 seconds.
            m_currentSpawnInterval = ParticleSystem.Settings.SpawnInterval + (float)EngineHelper.Random.NextDouble() * ParticleSystem.Settings.SpawnIntervalRandomness;
        }
        public void Dispose()
        {
            if (ParticleSystem != null)
            {
                ParticleSystem.Dispose();
                ParticleSystem = null;
            }
        }
        public void Emit(float delta, Vector3 position)
        {
            if (ParticleSystem == null)
            {
                return;
            }

            // Equal start and end times, for example both 0, turn the window off: the emitter
            // spawns indefinitely and CurrentTime is not advanced.
            if (ParticleSystem.Settings.SpawnStartTime != ParticleSystem.Settings.SpawnEndTime)
            {
                CurrentTime += delta;
                if (CurrentTime < ParticleSystem.Settings.SpawnStartTime)
                {
                    return;
                }
                if (CurrentTime > ParticleSystem.Settings.SpawnEndTime)
                {
                    return;
                }
            }

            m_currentSpawnTime += delta;
            // Strictly greater, and the overshoot is dropped: with an interval of 0.1 and a delta
            // of 0.35, only one particle is added.
            if (m_currentSpawnTime > m_currentSpawnInterval)
            {
                m_currentSpawnTime = 0;
                m_currentSpawnInterval = ParticleSystem.Settings.SpawnInterval + (float)EngineHelper.Random.NextDouble() * ParticleSystem.Settings.SpawnIntervalRandomness;
                ParticleSystem.AddParticle(position, Vector3.Zero);
            }
        }
        public void Burst(Vector3 position)
        {
            if (ParticleSystem == null)
            {
                return;
            }

            // All particles get the same position and a zero velocity.
            for (int i = 0; i < ParticleSystem.Settings.MaxParticles; i++)
            {
                ParticleSystem.AddParticle(position, Vector3.Zero);
            }
        }
        public void Draw(IGameCamera camera)
        {
            if (ParticleSystem == null)
            {
                return;
            }

            ParticleSystem.Draw(camera);
        }
    }
}
