/*
 * Simulates camera-facing particles on the CPU in fixed arrays sized by Settings.MaxParticles and
 * draws them as indexed quads. Initialize must run first: it sizes the arrays, builds the static
 * index pattern and loads or reuses the shader. AddParticle writes a particle into the packed live
 * range [0, AliveParticles), or over an existing slot once the pool is full. Update advances every
 * live particle, compacts out expired ones and rebuilds each particle's four vertices around the
 * camera, and Draw submits the first AliveParticles quads. Scale and Rotation are read when
 * particles spawn, and Scale is also read on every Update.
 */
using System;
using Microsoft.Xna.Framework;
using EngineCore.Common;
using EngineCore.Common.Cameras;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace EngineCore.Rendering.Particles.Billboards
{
    public class BillboardParticleSystem
    {

        /// <summary>
        /// Six indices per particle, forming two triangles over its four vertices.
        /// </summary>
        private short[] m_indices;
        private BillboardVertex[] m_vertices;
        private ParticleComputeData[] m_particlesData;
        private EffectParameter m_viewProjectionParameter;
        private BlendState m_blendState;
        /// <summary>
        /// Shared by all instances and created by the first Initialize call.
        /// </summary>
        public static VertexDeclaration VertexDeclaration;

        private Game m_game;

        public float Scale;
        public Quaternion Rotation;

        public ParticleSettings Settings;
        public int AliveParticles = 0;

        private BoundingBox m_bounds;

        /// <summary>
        /// The slot overwritten once the pool is full; it cycles through 0..MaxParticles-1 on every
        /// add.
        /// </summary>
        int m_startIndex = 0;

        #region Public methods
        public void Initialize(Game game, ParticleSettings settings)
        {            
            m_game = game;
            Settings = settings;
            m_blendState = new BlendState() { ColorSourceBlend = settings.SourceBlend, AlphaSourceBlend = settings.SourceBlend, ColorDestinationBlend = settings.DestinationBlend, AlphaDestinationBlend = settings.DestinationBlend };
            InitParticles();
            LoadParticleEffect();
            if (VertexDeclaration == null)
            {
                VertexDeclaration = new VertexDeclaration(BillboardVertex.VertexElements);
            }
        }

        public void Dispose()
        {
            // Drops the arrays and the game reference; Initialize has to run again before Update,
            // Draw or AddParticle are used.
            m_vertices = null;
            m_particlesData = null;
            m_viewProjectionParameter = null;
            m_game = null;
        }

        private void InitParticles()
        {
            m_bounds = new BoundingBox();
            AliveParticles = 0;
            m_startIndex = 0;
            m_vertices = new BillboardVertex[Settings.MaxParticles * 4];
            m_particlesData = new ParticleComputeData[Settings.MaxParticles];
            m_indices = new short[6 * Settings.MaxParticles];

            // Index pattern example: particle 1 owns vertices 4 to 7 and indices 6 to 11, which
            // hold 4,5,6 and 5,7,6. Vertex numbers are stored as short, so they stay exact only
            // while 4 * MaxParticles - 1 is at most 32767, that is, for MaxParticles up to 8192.
            for (int i = 0; i < Settings.MaxParticles; i++)
            {
                int firstIndex = i * 6;
                int firstVertex = i * 4;
                m_indices[firstIndex + 0] = (short)(0 + firstVertex);
                m_indices[firstIndex + 1] = (short)(1 + firstVertex);
                m_indices[firstIndex + 2] = (short)(2 + firstVertex);
                m_indices[firstIndex + 3] = (short)(1 + firstVertex);
                m_indices[firstIndex + 4] = (short)(3 + firstVertex);
                m_indices[firstIndex + 5] = (short)(2 + firstVertex);
            }
        }

        public void LoadParticleEffect()
        {
            // A shader already present in Settings is reused as it is, without reapplying the
            // texture and technique; only a freshly loaded shader is configured here.
            if (Settings.Shader == null)
            {
                Effect effect = m_game.Content.Load<Effect>("Common\\Shaders\\Billboards");
                Settings.Shader = effect.Clone();
                SetParticleSettings();
            }
            // Cached so that Draw can set the camera matrix without a name lookup each frame.
            m_viewProjectionParameter = Settings.Shader.Parameters["ViewProjection"];
        }


        private void SetParticleSettings()
        {
            Settings.Shader.Parameters["Texture"].SetValue(EngineHelper.SafeLoadTexture(m_game,Settings.TexturePath));
            Settings.Shader.CurrentTechnique = Settings.Shader.Techniques["SimpleBillboard"];
            // The animated technique is chosen only when both FramesInRow and NumFrames are
            // non-zero; otherwise SimpleBillboard stays.
            if (Settings.FramesInRow != 0 && Settings.NumFrames != 0)
            {
                Settings.Shader.Parameters["FramesInRow"].SetValue(Settings.FramesInRow);
                Settings.Shader.CurrentTechnique = Settings.Shader.Techniques["AnimatedBillboard"];
            }
        }

        public BoundingBox GetBoundingBox()
        {
            // Starts inverted so the first position sets both corners; with no live particles the
            // returned box stays inverted. Only particle centers are included, not the extents of
            // their quads.
            m_bounds.Min = new Vector3(float.MaxValue);
            m_bounds.Max = new Vector3(float.MinValue);
            for (int i = 0; i < AliveParticles; i++)
            {
                Vector3 pos = m_particlesData[i].Position;

                m_bounds.Min = Vector3.Min(m_bounds.Min, pos);
                m_bounds.Max = Vector3.Max(m_bounds.Max, pos);

            }
            return m_bounds;
        }

        private void RemoveAllDead()
        {
            // Removal swaps with the last particle: the last live particle and its four vertices
            // move into slot i and the count drops by one. The particle moved into slot i is not
            // tested in this pass, because i then advances; a later call catches it. Expiry needs
            // CurrentTime to be strictly above Lifetime.
            for (int i = 0; i < AliveParticles; i++)
            {
                if (m_particlesData[i].CurrentTime > m_particlesData[i].Lifetime)
                {
                    --AliveParticles;
                    m_particlesData[i] = m_particlesData[AliveParticles];
                    m_vertices[4 * i + 0] = m_vertices[4 * AliveParticles + 0];
                    m_vertices[4 * i + 1] = m_vertices[4 * AliveParticles + 1];
                    m_vertices[4 * i + 2] = m_vertices[4 * AliveParticles + 2];
                    m_vertices[4 * i + 3] = m_vertices[4 * AliveParticles + 3];
                }
            }
        }

        private void CreateParticle(int index, Vector3 position, Vector3 velocity)
        {
            // Lifetime is Duration plus a random share of DurationRandomness.
            float lifetime = Settings.Duration + EngineHelper.GetParticleRandomValue() * Settings.DurationRandomness;

            // The emitter's velocity, scaled by EmitterVelocitySensitivity, is added to a random
            // velocity scaled by Scale. The sum is then rotated by Rotation, so the emitter's own
            // velocity is rotated as well.
            Vector3 particleVelocity = velocity * Settings.EmitterVelocitySensitivity;
            Vector3 velocityRand = EngineHelper.GetParticleRandomVector(Settings.MinVelocity, Settings.MaxVelocity) * Scale;
            particleVelocity += velocityRand;
            particleVelocity = Vector3.Transform(particleVelocity, Rotation);

            // rotationBlend lies in [0,1) from NextDouble. A blend of 0 gives MaxRotationSpeed and
            // values near 1 approach MinRotationSpeed. Example: min 1, max 3 and blend 0.25 give
            // 1*0.25 + 3*0.75 = 2.5.
            float rotationBlend = (float)EngineHelper.Random.NextDouble();
            float rotationSpeed = Settings.MinRotationSpeed * rotationBlend + Settings.MaxRotationSpeed * (1 - rotationBlend);
            float spawnDistance = EngineHelper.GetParticleRandomValue() * Settings.SpawnRadius;
            float spawnDirectionA = EngineHelper.GetParticleRandomValue() * MathHelper.TwoPi;
            float spawnDirectionB = EngineHelper.GetParticleRandomValue() * MathHelper.Pi - MathHelper.PiOver2;
            // Angle A turns around Z and angle B tilts toward Z. The direction (cosA cosB, sinA
            // cosB, sinB) therefore has length 1, and the point lies spawnDistance from the
            // center.
            float cosA = (float)Math.Cos(spawnDirectionA);
            float sinA = (float)Math.Sin(spawnDirectionA);
            float cosB = (float)Math.Cos(spawnDirectionB);
            float sinB = (float)Math.Sin(spawnDirectionB);
            // A radius of 2 places particles up to 2 units away, plus Offset.
            Vector3 spawnPosition = new Vector3(spawnDistance * cosA * cosB, spawnDistance * sinA * cosB,
                                                                spawnDistance * sinB) + Settings.Offset;
            // Offset is added before rotating, so it lies in the emitter's rotated frame; the
            // result is then moved to the emit position.
            spawnPosition = position + Vector3.Transform(spawnPosition, Rotation);
            float rotation = EngineHelper.GetParticleRandomValue() * MathHelper.TwoPi;
            // Size is set unscaled here, but Update overwrites it with the scaled lerp before any
            // vertex is built from it.
            m_particlesData[index] = new ParticleComputeData()
            {
                Lifetime = lifetime,
                CurrentTime = 0,
                RotationSpeed = rotationSpeed,
                Speed = particleVelocity,
                Rotation = rotation,
                Size = Settings.StartSize,
                Position = spawnPosition
            };

            // The corner texture coordinates (0,0), (1,0), (0,1) and (1,1) match the index order
            // 0,1,2 and 1,3,2, and ProcessParticlePosition turns them into corner offsets. Data is
            // cleared here; its X later holds the animation frame.
            m_vertices[index * 4] = new BillboardVertex()
            {
                Data = new Vector2()
            };
            m_vertices[index * 4 + 0].TexCoords = Vector2.Zero;

            m_vertices[index * 4 + 1] = new BillboardVertex()
            {
                Data = new Vector2()
            };
            m_vertices[index * 4 + 1].TexCoords = Vector2.UnitX;

            m_vertices[index * 4 + 2] = new BillboardVertex()
            {
                Data = new Vector2()
            };
            m_vertices[index * 4 + 2].TexCoords = Vector2.UnitY;

            m_vertices[index * 4 + 3] = new BillboardVertex()
            {
                Data = new Vector2()
            };
            m_vertices[index * 4 + 3].TexCoords = Vector2.One;
        }

        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            // When the pool is full, slot m_startIndex is overwritten instead of growing the pool.
            // Example with MaxParticles 3: the first three adds fill slots 0, 1 and 2 and leave
            // m_startIndex at 0, so the fourth add replaces slot 0 and moves m_startIndex to 1.
            if (AliveParticles == Settings.MaxParticles)
            {
                CreateParticle(m_startIndex, position, velocity);
            }
            else
            {
                CreateParticle(AliveParticles, position, velocity);
                AliveParticles++;
            }
            m_startIndex++;
            
            m_startIndex %= (Settings.MaxParticles);
        }
        #endregion

        #region Particle processing
        private Vector3 ProcessParticlePosition(Vector3 eyeVector, Vector3 side, Vector3 up, Vector3 center, Vector2 texCoord, float size, float sin, float cos)
        {
            // Centers the texture coordinate on the quad, flips Y so that up is positive, then
            // rotates it. Example with rotation 0 (sin 0, cos 1) and texCoord (0,0): t is (-0.5,
            // 0.5) and vector is (-0.5, -0.5), giving center - 0.5*size*side - 0.5*size*up.
            Vector2 t = new Vector2(texCoord.X - 0.5f, 0.5f - texCoord.Y);
            Vector2 vector = new Vector2(t.X * sin - t.Y * cos, t.X * cos + t.Y * sin);

            return center + size * (vector.X * side + vector.Y * up);
        }

        public void Update(float delta, IGameCamera camera)
        {
            Matrix viewProjection = camera.View * camera.Projection;
            // The third column of view*projection gives the viewing direction. Crossing it with
            // world Y, and then crossing again, yields the quad's up and side axes, so every quad
            // faces the camera.
            Vector3 eyeVector = new Vector3(viewProjection.M13, viewProjection.M23, viewProjection.M33);
            Vector3 upVector = Vector3.Normalize(Vector3.Cross(eyeVector, Vector3.UnitY));
            Vector3 sideVector = Vector3.Normalize(Vector3.Cross(upVector, eyeVector));
            for (int i = 0; i < AliveParticles; i++)
            {
                // Simulation pass: the age advances, and color (MinColor to MaxColor) and size
                // (StartSize to EndSize) follow the normalized age. Gravity scaled by Scale
                // changes the speed before the speed moves the position.
                m_particlesData[i].CurrentTime += delta;
                float normalizedCurrentTime = m_particlesData[i].NormalizedTime;
                m_particlesData[i].Color = Color.Lerp(Settings.MinColor, Settings.MaxColor, normalizedCurrentTime);
                m_particlesData[i].Speed += Settings.Gravity * Scale * delta;
                m_particlesData[i].Position += m_particlesData[i].Speed * delta;
                m_particlesData[i].Rotation += m_particlesData[i].RotationSpeed * delta;
                m_particlesData[i].Size = MathHelper.Lerp(Settings.StartSize, Settings.EndSize, normalizedCurrentTime) * Scale;
            }
            // Dead particles are compacted out before vertices are rebuilt, so only live particles
            // fill the first AliveParticles quads.
            RemoveAllDead();
            for (int i = 0; i < AliveParticles; i++)
            {
                float normalizedCurrentTime = m_particlesData[i].NormalizedTime;
                Color color = m_particlesData[i].Color;

                // The frame index comes from age: NumFrames 8 at normalized time 0.3 gives frame
                // 2, which is written to Data.X of each corner.
                int frame = (int)(Settings.NumFrames * normalizedCurrentTime);
                float sin = (float)Math.Sin(m_particlesData[i].Rotation);
                float cos = (float)Math.Cos(m_particlesData[i].Rotation);
                for (int j = 0; j < 4; ++j)
                {
                    int index = i * 4 + j;
                    m_vertices[index].Color = color;
                    m_vertices[index].Position = ProcessParticlePosition(eyeVector, sideVector, upVector, m_particlesData[i].Position, m_vertices[index].TexCoords,
                                                                    m_particlesData[i].Size, sin, cos);
                    m_vertices[index].Data.X = frame;
                }
            }
        }

        public void Draw(IGameCamera camera)
        {
            if (AliveParticles == 0)
                return;
            // Uses the blend factors from Settings and tests against depth without writing to it;
            // these device states stay set after the draw.
            m_game.GraphicsDevice.BlendState = m_blendState;
            m_game.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

            m_viewProjectionParameter.SetValue(camera.View * camera.Projection);
            for (int i = 0; i < Settings.Shader.CurrentTechnique.Passes.Count; i++)
            {
                Settings.Shader.CurrentTechnique.Passes[i].Apply();
                // Draws AliveParticles quads, two triangles each, from the first 4 *
                // AliveParticles vertices. The index pattern built once covers them because live
                // particles are packed at the front.
                m_game.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, m_vertices, 0, AliveParticles * 4, m_indices, 0, AliveParticles * 2, VertexDeclaration);
            }
        }
        #endregion
    }

}
