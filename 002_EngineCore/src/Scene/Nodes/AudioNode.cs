/*
 * Plays one cue from the main sound bank, placed in 3D at the node's position. Initialize
 * registers the SoundID, resolves it through the scene graph's resource manager to a cue name and
 * fetches that cue; every failure path leaves Cue null instead of throwing. OnNodePlaced builds
 * the emitter and starts playback, and Update then re-applies 3D settings each frame. Update
 * relies on OnNodePlaced having created the emitter whenever Cue is set. The node asks to be
 * deleted once the cue is missing or has stopped, and Deinitialize unregisters the SoundID and
 * stops and disposes the cue.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Common;
using EngineCore.Common.Cameras;
using EngineCore.Rendering.Debug;
using EngineCore.Rendering.Materials;

namespace EngineCore.Scene.Nodes
{
    /// <summary>
    /// Sound node that spatially plays cue sounds - can store only one cue sound at the time
    /// </summary>
    public class AudioNode : INode
    {
        /// <summary>
        /// Half-extent of the marker AABB; a node at (5,0,0) gets a box from (4,-1,-1) to (6,1,1).
        /// </summary>
        private const float MarkerRadius = 1f;

        /// <summary>
        /// Soundbank-wide unique sound cue id
        /// </summary>
        [XmlElement("SoundID")]
        public string SoundID { get; set; }

        /// <summary>
        /// Null whenever the cue could not be created, so every member checks it before use.
        /// </summary>
        [XmlElement("Cue")]
        public Cue Cue { get; set; }

        #region Life cycle methods

        
        /// <summary>
        /// Override needed since we want to destroy cue object when it is not needed anymore
        /// </summary>
        [XmlIgnore]
        public override bool NeedToDelete
        {
            // A null cue counts as finished, so a node whose cue was skipped or failed reports
            // true at once; the getter ignores the base flag that the setter writes.
            get { return Cue == null || !Cue.IsPlaying; }
            set { base.NeedToDelete = value; }
        }
        public override string GetNodeType()
        {
            return "AudioNode";
        }

        /// <summary>
        /// Sound node only lives in sound pass
        /// </summary>
        /// <param name="criteria"></param>
        /// <returns></returns>
        public override bool CheckCriteria(NodeCriteria criteria)
        {
            // False for every criteria, so this node never enters a criteria-filtered render pass.
            return false;
        }

        /// <summary>
        /// Method will use node position as ray distance point
        /// </summary>
        public override float GetDistanceSquared(Ray ray)
        {
            // Measures from the ray origin to the node position, not along the ray; origin (0,0,0)
            // and position (3,4,0) give 25.
            return (Position - ray.Position).LengthSquared();
        }

        public override void Deinitialize(Game game)
        {
            // Runs before the cue check, so it balances the RegisterCue call in Initialize even
            // when no cue was ever created.
            EngineHelper.UnregisterCue(SoundID);
            base.Deinitialize(game);
            // The IsDisposed check keeps a second Deinitialize from stopping or disposing an
            // already disposed cue.
            if (Cue != null && !Cue.IsDisposed)
            {
                Cue.Stop(AudioStopOptions.Immediate);
                Cue.Dispose();
            }
        }

        public override void Initialize(Game game, SceneGraph sceneGraph)
        {
            // Registered before the early returns, so each Initialize is matched by the unregister
            // in Deinitialize whatever path it takes.
            EngineHelper.RegisterCue(SoundID);

            // if limit is reached, skip creating cue
            if (!Config.EnableSounds || !EngineHelper.CanCreateSoundInstance(SoundID))
            {
                return;
            }
            
            // base.Initialize is not called, so the material lookup by name is skipped and the
            // error material below is used as a placeholder.
            if (m_controller != null)
            {
                m_controller.Initialize(game, this);
            }
            m_material = Config.ErrorModelMaterial;

            // load sound cue
            if (EngineHelper.MainSoundBank == null)
            {
                GameLog.WriteLine(LogLevel.Warning, "Missing main sound bank. Did you forget to add sound bank creation in code?");
                return;   
            }

            // The SoundID is a resource key under the "Sound" category; the stored object is cast
            // to the cue name.
            var cueName = (string)sceneGraph.ResourceManager.GetObject(SoundID, "Sound");
            if (cueName == null)
            {
                GameLog.WriteLine(LogLevel.Error, "Missing cue sound with ID' " + SoundID + "' in main sound back");
                return;
            }
                
            try
            {
                Cue = EngineHelper.MainSoundBank.GetCue(cueName);
            }
            catch (InstancePlayLimitException exception)
            {
                // On hitting the instance limit the cue stays null and RegisterCueLimit records
                // the limit for this SoundID.
                GameLog.WriteLine(LogLevel.Debug, "Cue instance limit exceeded, ID '" + SoundID + "'");
                GameLog.WriteLine(LogLevel.Debug, "Details:\n" + exception.ToString());
                Cue = null;
                EngineHelper.RegisterCueLimit(SoundID);
            }
            catch (ArgumentException exception)
            {
                // An ArgumentException from GetCue is logged as an error and leaves Cue null, so
                // the node is removed through NeedToDelete.
                GameLog.WriteLine(LogLevel.Error, "Can't load cue sound with ID '" + SoundID + "' in main sound back");
                GameLog.WriteLine(LogLevel.Debug, "Details:\n" + exception.ToString());
                Cue = null;
            }
        }

        /// <summary>
        /// Apply 3D sound settings to cue and play it!
        /// </summary>
        public override void OnNodePlaced()
        {
            if (Cue == null) return;
            // The emitter exists only from here on; Update dereferences it whenever Cue is
            // non-null.
            m_emitter = new AudioEmitter();
            m_emitter.Forward = Vector3.Zero;
            m_emitter.Up = Vector3.Zero;
            m_emitter.Position = Position;
            // 3D settings are applied before Play so that the first audible output is already
            // positioned.
            Cue.Apply3D(EngineHelper.Listener, m_emitter);
            Cue.Play();
        }

        /// <summary>
        /// Small AABB
        /// </summary>
        public override void CalcAABB()
        {
            // The cached flag is cleared by INode's Position, Scale and Orientation setters and by
            // its transform helpers.
            if (m_AABBCalculated) return;
            // simple
            m_AABB.Min = Position - new Vector3(MarkerRadius);
            m_AABB.Max = Position + new Vector3(MarkerRadius);
            m_AABBCalculated = true;
        }

        public override void Update(float delta, bool editorMode)
        {
            base.Update(delta, editorMode);
            // Re-applying every frame keeps the sound's position in step with a moving node or
            // listener.
            if (Cue == null) return;
            m_emitter.Position = Position;
            Cue.Apply3D(EngineHelper.Listener, m_emitter);
        }

        public override void Render(IGameCamera camera)
        {
            // The marker box is drawn only in debug mode; base.Render then draws the controller's
            // debug output.
            if (Config.DebugDraw)
            {
                AABBRender.Draw(m_AABB, m_AABBColor, camera);
            }
            base.Render(camera);
        }

        #endregion

        private AudioEmitter m_emitter = null;
    }
}
