/*
 * The base for cameras: public position and matrix fields that subclasses fill in Update, plus a
 * picking ray cast from a screen point through the Viewport. GetSelectionRay uses the current
 * Viewport, Projection and View, so the Viewport must be set and Update must have run.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EngineCore.Common.Cameras
{
    public abstract class IGameCamera
    {
        protected Viewport m_viewport;
        public Viewport Viewport
        {
            get { return m_viewport; }
            set { m_viewport = value; }
        }

        public Vector3 Position;
        public Vector3 Lookup;

        public Matrix World;
        public Matrix View;
        public Matrix Projection;

        public abstract BoundingFrustum GetFrustum();

        public Ray GetSelectionRay(int x, int y)
        {
            // Depths 0 and 1 unproject to the near and far planes at the same pixel.
            Vector3 nearsource = new Vector3(x, y, 0.0f);
	        Vector3 farsource = new Vector3(x, y, 1.0f);

	        // An identity world matrix gives both points in world space.
	        Vector3 nearPoint = Viewport.Unproject(nearsource, Projection, View , Matrix.Identity);
	        Vector3 farPoint = Viewport.Unproject(farsource, Projection, View, Matrix.Identity);

	        Vector3 direction = farPoint - nearPoint;

	        // Normalizing makes the ray direction unit length, while the origin stays on the near
	        // plane.
	        direction.Normalize();

            return new Ray(nearPoint, direction);
        }
        public abstract void Update(float delta);
    }
}
