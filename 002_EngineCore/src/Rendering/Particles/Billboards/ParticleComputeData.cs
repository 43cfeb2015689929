/*
 * Per-particle simulation state that the billboard system keeps on the CPU.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace EngineCore.Rendering.Particles.Billboards
{
    public struct ParticleComputeData
    {
        public Vector3 Position;
        public Vector3 Speed;
        public float RotationSpeed;
        public float Rotation;
        public float Size;
        public Color Color;
        public float Lifetime;
        public float CurrentTime;
        public float NormalizedTime { get 
        {
            // A zero lifetime counts as fully aged, which avoids division by zero. The ratio is
            // not clamped: 1.5 seconds into a 1 second life gives 1.5.
            if (Lifetime == 0) return 1;
            return CurrentTime / Lifetime; 
        } }
        
    }
}
