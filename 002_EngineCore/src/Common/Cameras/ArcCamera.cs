/*
 * An orbit camera that sits on a sphere of radius R around Lookup, where Phi is the angle around
 * the vertical axis and Alpha is the elevation. Update rebuilds Position from these angles, then
 * sets View to look from Position at Lookup with Vector3.Up, and sets World to a translation to
 * Position. Alpha is clamped just short of ±90° so the view direction never lines up with Up. The
 * constructor sets the projection and Position but not View, so View keeps its default value until
 * the first Update.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace EngineCore.Common.Cameras
{
    public class ArcCamera : IGameCamera
    {
        public float Phi { get; set; }
        private float m_alpha;

        public float Alpha
        {
            get { return m_alpha; }
            set 
            {
                // For example, 100° is stored as 89.5° and −95° as −89.5°, which keeps the look
                // direction from becoming parallel to the up vector.
                if (value >= MathHelper.ToRadians(90))
                    m_alpha = MathHelper.ToRadians(90)-MathHelper.ToRadians(0.5f);
                else if (value <= MathHelper.ToRadians(-90))
                    m_alpha = MathHelper.ToRadians(-90)+MathHelper.ToRadians(0.5f);
                else
                    m_alpha = value; 
            }
        }
        public float R { get; set; }
       
        public ArcCamera(float aspect, float fov)
        {
            R = 80;
            Alpha = MathHelper.ToRadians(45);
            Phi = MathHelper.ToRadians(0);
            Lookup = Vector3.Zero ;
            Projection = Matrix.CreatePerspectiveFieldOfView(fov, aspect, Config.NearPlaneDistance, Config.FarPlaneDistance);
            float sin_a = (float)Math.Sin(Alpha);
            float cos_a = (float)Math.Cos(Alpha);
            float sin_p = (float)Math.Sin(Phi);
            float cos_p = (float)Math.Cos(Phi);

            // With the defaults of Alpha 45°, Phi 0 and R 80, Position is (56.57, 56.57, 0)
            // relative to Lookup.
            Position = new Vector3(cos_a * cos_p, sin_a, cos_a * sin_p) * R + Lookup;
        }

        /// <summary>
        /// Call this after the aspect ratio or the field of view changes; the near and far planes
        /// come from Config.
        /// </summary>
        public void ResetProjection(float aspect, float fov)
        {
            Projection = Matrix.CreatePerspectiveFieldOfView(fov, aspect, Config.NearPlaneDistance, Config.FarPlaneDistance);
        }

        public override BoundingFrustum GetFrustum()
        {
            // The frustum is built from View times Projection, so it reflects the View from the
            // last Update.
            return new BoundingFrustum(View*Projection);
        }

        public override void Update(float delta)
        {
            float sin_a = (float)Math.Sin(Alpha);
            float cos_a = (float)Math.Cos(Alpha);
            float sin_p = (float)Math.Sin(Phi);
            float cos_p = (float)Math.Cos(Phi);
            Position = new Vector3(cos_a * cos_p, sin_a, cos_a * sin_p) * R + Lookup;
            View = Matrix.CreateLookAt(Position, Lookup, Vector3.Up);

            // World only places the camera at Position and carries no rotation.
            World = Matrix.CreateTranslation(Position);
        }
    }
}
