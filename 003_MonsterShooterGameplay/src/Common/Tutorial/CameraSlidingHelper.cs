namespace MonsterShooter.Gameplay.Common.Tutorial
{
    using Microsoft.Xna.Framework;
    using EngineCore.Scene.Nodes;
    using EngineCore.Common.Cameras;

    /// <summary>
    /// Moves an arc camera's look-at point either at once or linearly over a given time.
    /// </summary>
    internal class CameraSlidingHelper
    {
        private ArcCamera m_camera;

        private float allTime;
        private float timer;
        private Vector3 oldPosition;
        private Vector3 newPosition;

        public CameraSlidingHelper(IGameCamera camera)
        {
            // Becomes null when the camera is not an ArcCamera, and later calls would then fail.
            m_camera = camera as ArcCamera;
        }

        public void SlideToNode(INode node, float time)
        {
            SlideToVector3(node.Position, time);
        }

        public void SlideToVector3(Vector3 vector, float time)
        {
            allTime = time;
            timer = time;
            oldPosition = ((IGameCamera)m_camera).Lookup;
            newPosition = vector;
        }

        public void GoToNode(INode node)
        {
            GoToVector3(node.Position);
        }

        public void GoToVector3(Vector3 vector)
        {
            ((IGameCamera)m_camera).Lookup = vector;
        }

        public void Reset()
        {
            allTime = 0;
            timer = 0;
        }

        public void Update(GameTime gameTime)
        {
            // Zero means no slide is active.
            if (allTime == 0)
            {
                return;
            }

            // Progress runs from 1 down to 0; for time 2 with 0.5s left, progress is 0.25 and the
            // look-at point is 25% old and 75% new. A timer run below 0 counts as 0.
            float progress = (float)(MathHelper.Max(timer, 0) / allTime);
            ((IGameCamera)m_camera).Lookup = oldPosition * progress + newPosition * ((float)(1.0d - progress));

            if (timer > 0)
            {
                timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                allTime = 0;
            }
        }
    }
}
