// Stand-in for Oops.Xna.Framework.Audio.AudioComponent (Oops.Xna.Framework library), written from
// this repo's calls only.
using Microsoft.Xna.Framework;

namespace Oops.Xna.Framework.Audio
{
    /// <summary>
    /// Owns the XACT audio engine: builds it from <see cref="SettingsFile"/> when initialised and
    /// updates it every frame.
    /// </summary>
    public class AudioComponent : GameComponent
    {
        private Microsoft.Xna.Framework.Audio.AudioEngine m_audioEngine;

        public AudioComponent(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// The XACT settings (.xgs) file; set before the game initialises its components.
        /// </summary>
        public string SettingsFile { get; set; }

        /// <summary>
        /// The engine made from <see cref="SettingsFile"/>; null until Initialize.
        /// </summary>
        public Microsoft.Xna.Framework.Audio.AudioEngine AudioEngine
        {
            get { return m_audioEngine; }
        }

        public override void Initialize()
        {
            m_audioEngine = new Microsoft.Xna.Framework.Audio.AudioEngine(SettingsFile);
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            m_audioEngine.Update();
            base.Update(gameTime);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && m_audioEngine != null)
            {
                m_audioEngine.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
