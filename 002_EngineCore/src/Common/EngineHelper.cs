using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Collision;
using JigLibX.Physics;
using EngineCore.Scene;
using EngineCore.Scene.Nodes;
using EngineCore.Scene.Controllers;

namespace EngineCore.Common
{
    /// <summary>
    /// Shared helpers: texture loading, sounds, lighting, picking, physics and maths.
    /// </summary>
    public static class EngineHelper
    {
        #region Fields

        /// <summary>
        /// Cosine tolerance under which a direction counts as already facing its target.
        /// </summary>
        public const float CosEps = 0.999f;

        /// <summary>
        /// All-zero matrix, the "not found" result of transform queries.
        /// </summary>
        public static readonly Matrix ZeroMatrix = new Matrix();

        /// <summary>
        /// Surface properties given to every collision primitive.
        /// </summary>
        public static readonly MaterialProperties DefaultMaterialProperties = new MaterialProperties();

        // Live AudioNode count per sound ID, and the count at which a sound hit its instance limit.
        private static readonly Dictionary<string, int> m_cueCounts = new Dictionary<string, int>();
        private static readonly Dictionary<string, int> m_cueLimits = new Dictionary<string, int>();
        private static readonly Random m_particleRandom = new Random();

        #endregion

        #region Properties

        /// <summary>
        /// Shared random number generator.
        /// </summary>
        public static Random Random { get; } = new Random();

        /// <summary>
        /// Main XACT sound bank (may be null).
        /// </summary>
        public static SoundBank MainSoundBank { get; set; }

        /// <summary>
        /// Main XACT wave bank, kept alive here.
        /// </summary>
        public static WaveBank MainWaveBank { get; set; }

        /// <summary>
        /// The one listener 3D sounds are heard by.
        /// </summary>
        public static AudioListener Listener { get; } = new AudioListener();

        #endregion

        #region Textures

        /// <summary>
        /// Loads an image file relative to the content root; on failure logs and returns
        /// Config.ErrorTexture.
        /// </summary>
        public static Texture2D SafeLoadTexture(Game game, string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                GameLog.WriteLine(LogLevel.Warning, "SafeLoadTexture: empty texture path");
                return Config.ErrorTexture;
            }
            return SafeLoadTextureGlobal(game, Path.Combine(game.Content.RootDirectory, path));
        }

        /// <summary>
        /// Loads an image file from a path used as given (working directory relative or
        /// absolute); on failure logs and returns Config.ErrorTexture.
        /// </summary>
        public static Texture2D SafeLoadTextureGlobal(Game game, string path)
        {
            try
            {
                return Texture2D.FromFile(game.GraphicsDevice, path.Replace('\\', '/'));
            }
            catch (Exception ex)
            {
                GameLog.WriteLine(LogLevel.Error, "Can't load texture '" + path + "'");
                GameLog.WriteLine(LogLevel.Debug, ex.ToString());
                return Config.ErrorTexture;
            }
        }

        #endregion

        #region Sounds

        /// <summary>
        /// Gets a cue from the main sound bank; null (logged) when there is no name, no bank, no
        /// such cue or no free instance.
        /// </summary>
        public static Cue SafeGetCue(string cueName)
        {
            if (String.IsNullOrEmpty(cueName) || MainSoundBank == null)
            {
                GameLog.WriteLine(LogLevel.Warning, "SafeGetCue: no sound bank or cue name '" + cueName + "'");
                return null;
            }
            try
            {
                return MainSoundBank.GetCue(cueName);
            }
            catch (Exception ex)
            {
                GameLog.WriteLine(LogLevel.Error, "SafeGetCue: can't get cue '" + cueName + "'");
                GameLog.WriteLine(LogLevel.Debug, ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Plays a 2D sound once, if sounds are on; failures are ignored.
        /// </summary>
        public static void PlaySound(string cueName)
        {
            if (!Config.EnableSounds || String.IsNullOrEmpty(cueName) || MainSoundBank == null)
                return;
            try
            {
                MainSoundBank.PlayCue(cueName);
            }
            catch (Exception ex)
            {
                GameLog.WriteLine(LogLevel.Debug, "PlaySound: can't play cue '" + cueName + "': " + ex.Message);
            }
        }

        /// <summary>
        /// Adds a one-shot 3D sound node at a position; it plays when placed and is removed when
        /// its cue stops.
        /// </summary>
        public static void Create3DSound(string soundId, Vector3 position, Game game, SceneGraph sceneGraph)
        {
            CreateSoundNode(soundId, position, null, game, sceneGraph);
        }

        /// <summary>
        /// As Create3DSound, but the sound follows the node.
        /// </summary>
        public static void CreateAttachedSound(string soundId, INode node, Game game, SceneGraph sceneGraph)
        {
            LinkToNodeController controller = new LinkToNodeController();
            controller.NodeToLink = node;
            CreateSoundNode(soundId, node.Position, controller, game, sceneGraph);
        }

        private static void CreateSoundNode(string soundId, Vector3 position, IController controller, Game game, SceneGraph sceneGraph)
        {
            if (String.IsNullOrEmpty(soundId) || sceneGraph == null)
                return;

            AudioNode node = new AudioNode();
            node.SoundID = soundId;
            node.Position = position;
            node.NeedToSerialize = false;
            node.Controller = controller;
            node.Initialize(game, sceneGraph);
            sceneGraph.AddNode(node);
        }

        /// <summary>
        /// Counts one more live sound node for the ID.
        /// </summary>
        public static void RegisterCue(string soundId)
        {
            string key = soundId ?? String.Empty;
            int count;
            m_cueCounts.TryGetValue(key, out count);
            m_cueCounts[key] = count + 1;
        }

        /// <summary>
        /// Counts one live sound node less for the ID.
        /// </summary>
        public static void UnregisterCue(string soundId)
        {
            string key = soundId ?? String.Empty;
            int count;
            if (m_cueCounts.TryGetValue(key, out count) && count > 0)
                m_cueCounts[key] = count - 1;
        }

        /// <summary>
        /// Records that the ID hit its instance limit at the current count.
        /// </summary>
        public static void RegisterCueLimit(string soundId)
        {
            string key = soundId ?? String.Empty;
            int count;
            m_cueCounts.TryGetValue(key, out count);
            m_cueLimits[key] = count;
        }

        /// <summary>
        /// False when a limit is recorded for the ID and the current count (the new node
        /// included) has reached it.
        /// </summary>
        public static bool CanCreateSoundInstance(string soundId)
        {
            string key = soundId ?? String.Empty;
            int limit, count;
            if (!m_cueLimits.TryGetValue(key, out limit))
                return true;
            m_cueCounts.TryGetValue(key, out count);
            return count < limit;
        }

        #endregion

        #region Lighting and picking

        /// <summary>
        /// Fills result with the lights nearest to center whose radius reaches it, nearest
        /// first; unused slots are null.
        /// </summary>
        public static void CheckLights(Vector3 center, IList<LightNode> lights, LightNode[] result, int maxLights)
        {
            List<LightNode> inRange = new List<LightNode>();
            foreach (LightNode light in lights)
            {
                if ((light.Position - center).LengthSquared() <= light.RadiusSquared)
                    inRange.Add(light);
            }
            inRange.Sort((a, b) => (a.Position - center).LengthSquared().CompareTo((b.Position - center).LengthSquared()));

            for (int i = 0; i < maxLights; i++)
                result[i] = i < inRange.Count ? inRange[i] : null;
        }

        /// <summary>
        /// Sets the light parameters (lightCount, lightPositions, lightColors, lightRadii,
        /// lightFalloffs) of every effect of the model; effects without them are left alone.
        /// </summary>
        public static void SetupModelLighting(Model model, LightNode[] lights, int lightCount)
        {
            Vector3[] positions = new Vector3[lightCount];
            Vector4[] colors = new Vector4[lightCount];
            float[] radii = new float[lightCount];
            float[] falloffs = new float[lightCount];
            int count = 0;
            for (int i = 0; i < lightCount; i++)
            {
                LightNode light = lights[i];
                if (light == null)
                    continue;
                positions[count] = light.Position;
                colors[count] = light.ColorVector;
                radii[count] = light.Radius;
                falloffs[count] = light.Falloff;
                count++;
            }

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    EffectParameter parameter = effect.Parameters["lightCount"];
                    if (parameter == null)
                        continue;
                    parameter.SetValue(count);
                    effect.Parameters["lightPositions"]?.SetValue(positions);
                    effect.Parameters["lightColors"]?.SetValue(colors);
                    effect.Parameters["lightRadii"]?.SetValue(radii);
                    effect.Parameters["lightFalloffs"]?.SetValue(falloffs);
                }
            }
        }

        /// <summary>
        /// Squared distance along the ray to the nearest mesh bounding sphere of the model
        /// placed by world; float.MaxValue when nothing is hit.
        /// </summary>
        public static float CalcDistanceSquared(Ray ray, Model model, Matrix world)
        {
            if (model == null)
                return float.MaxValue;

            Matrix[] bones = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(bones);

            float result = float.MaxValue;
            foreach (ModelMesh mesh in model.Meshes)
            {
                BoundingSphere sphere = mesh.BoundingSphere.Transform(bones[mesh.ParentBone.Index] * world);
                float? distance = ray.Intersects(sphere);
                if (distance.HasValue && distance.Value * distance.Value < result)
                    result = distance.Value * distance.Value;
            }
            return result;
        }

        /// <summary>
        /// Pixel position (origin top-left) of world.Translation + offset.
        /// </summary>
        public static Vector2 GetScreenCoords(Matrix viewProj, Matrix world, Vector3 offset, int width, int height)
        {
            Vector4 clip = Vector4.Transform(new Vector4(world.Translation + offset, 1.0f), viewProj);
            if (clip.W != 0.0f)
                clip /= clip.W;
            return new Vector2((clip.X + 1.0f) * 0.5f * width, (1.0f - clip.Y) * 0.5f * height);
        }

        #endregion

        #region Physics

        /// <summary>
        /// Gives the body its mass and returns the centre of mass of its skin, in skin space.
        /// </summary>
        public static Vector3 SetMass(float mass, ref Body body)
        {
            body.Mass = mass;
            return body.CollisionSkin != null ? body.CollisionSkin.CentreOfMass : Vector3.Zero;
        }

        #endregion

        #region Maths

        /// <summary>
        /// True when the angle between a and b is within acos(cosAngle); false for zero vectors.
        /// </summary>
        public static bool CheckAngleInRange(ref Vector3 a, ref Vector3 b, float cosAngle)
        {
            float lengths = a.Length() * b.Length();
            if (lengths == 0.0f)
                return false;
            return Vector3.Dot(a, b) / lengths >= cosAngle;
        }

        /// <summary>
        /// +1 when turning from by a positive angle about +Y brings it toward to, else -1.
        /// </summary>
        public static int GetOrientation(ref Vector3 from, ref Vector3 to)
        {
            return Vector3.Cross(from, to).Y > 0.0f ? 1 : -1;
        }

        /// <summary>
        /// Uniform random value in [0, 1) for particles.
        /// </summary>
        public static float GetParticleRandomValue()
        {
            return (float)m_particleRandom.NextDouble();
        }

        /// <summary>
        /// Per-component random vector between min and max, for particles.
        /// </summary>
        public static Vector3 GetParticleRandomVector(Vector3 min, Vector3 max)
        {
            return new Vector3(
                MathHelper.Lerp(min.X, max.X, GetParticleRandomValue()),
                MathHelper.Lerp(min.Y, max.Y, GetParticleRandomValue()),
                MathHelper.Lerp(min.Z, max.Z, GetParticleRandomValue()));
        }

        /// <summary>
        /// Per-component random vector between min and max.
        /// </summary>
        public static Vector3 GetRandomVector(Vector3 min, Vector3 max)
        {
            return new Vector3(
                MathHelper.Lerp(min.X, max.X, (float)Random.NextDouble()),
                MathHelper.Lerp(min.Y, max.Y, (float)Random.NextDouble()),
                MathHelper.Lerp(min.Z, max.Z, (float)Random.NextDouble()));
        }

        /// <summary>
        /// Random point on the line from min to max (one random factor for all components).
        /// </summary>
        public static Vector3 GetRandomLerpedVector(Vector3 min, Vector3 max)
        {
            return Vector3.Lerp(min, max, (float)Random.NextDouble());
        }

        /// <summary>
        /// Colour with its RGB multiplied by m (clamped), alpha kept.
        /// </summary>
        public static Color MultiplyColor(Color color, Vector3 m)
        {
            return new Color(new Vector4(color.ToVector3() * m, color.A / 255.0f));
        }

        /// <summary>
        /// Angles (pitch in X, yaw in Y, roll in Z) such that
        /// Matrix.CreateFromYawPitchRoll(v.Y, v.X, v.Z) rebuilds the rotation.
        /// </summary>
        public static Vector3 GetEulerAnglesFromRotationMatrix(Matrix m)
        {
            float pitch = (float)Math.Asin(MathHelper.Clamp(-m.M32, -1.0f, 1.0f));
            float yaw = (float)Math.Atan2(m.M31, m.M33);
            float roll = (float)Math.Atan2(m.M12, m.M22);
            return new Vector3(pitch, yaw, roll);
        }

        #endregion

        #region Misc

        /// <summary>
        /// prefix + current date and time + extension, e.g. Screen_2024-01-31_12-00-00-000.bmp.
        /// </summary>
        public static string GetFilenameWithDate(string prefix, string extension)
        {
            return prefix + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + extension;
        }

        /// <summary>
        /// First game component that is a T, or null.
        /// </summary>
        public static T FindGameComponent<T>(Game game) where T : class
        {
            foreach (IGameComponent component in game.Components)
            {
                T result = component as T;
                if (result != null)
                    return result;
            }
            return null;
        }

        #endregion
    }
}
