/*
 * Moves an arc camera's look-at point from where it is toward a target, either at once or blended
 * linearly over a given number of seconds. SlideToVector3 records the start and target and arms
 * the countdown. Update, called each frame, writes the blend and counts down. It ends the slide
 * only after a frame with no time left has put the camera exactly on the target.
 */
namespace MonsterShooter.Gameplay.Common.Tutorial
{
    using Microsoft.Xna.Framework;
    using EngineCore.Scene.Nodes;
    using EngineCore.Common.Cameras;

    internal class CameraSlidingHelper
    {
        private ArcCamera m_camera;

        private float m_slideTime;
        private float m_timeLeft;
        private Vector3 m_startLookup;
        private Vector3 m_targetLookup;

        public CameraSlidingHelper(IGameCamera camera)
        {
            // Callers must pass an ArcCamera, since the other methods use m_camera directly.
            m_camera = camera as ArcCamera;
        }

        public void SlideToNode(INode node, float time)
        {
            SlideToVector3(node.Position, time);
        }

        public void SlideToVector3(Vector3 vector, float time)
        {
            m_slideTime = time;
            m_timeLeft = time;
            m_startLookup = m_camera.Lookup;
            m_targetLookup = vector;
        }

        public void GoToNode(INode node)
        {
            GoToVector3(node.Position);
        }

        public void GoToVector3(Vector3 vector)
        {
            m_camera.Lookup = vector;
        }

        public void Reset()
        {
            m_slideTime = 0;
            m_timeLeft = 0;
        }

        public void Update(GameTime gameTime)
        {
            // A slide time of zero marks the helper idle, so after Reset or a finished slide the
            // camera is left alone; SlideToVector3 with time 0 moves nothing.
            if (m_slideTime == 0)
            {
                return;
            }

            // Progress runs from 1 down to 0; for time 2 with 0.5s left, progress is 0.25 and the
            // look-at point is 25% old and 75% new. Time left below 0 counts as 0.
            float progress = MathHelper.Max(m_timeLeft, 0) / m_slideTime;
            m_camera.Lookup = m_startLookup * progress + m_targetLookup * ((float)(1.0d - progress));

            if (m_timeLeft > 0)
            {
                m_timeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                m_slideTime = 0;
            }
        }
    }
}
