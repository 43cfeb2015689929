namespace EngineCore.Skinning
{
    /// <summary>
    /// One clip playing in an AnimationBlender, with its own time, speed, weight and modes.
    /// </summary>
    public class AnimationBlendData
    {
        public string Name { get; set; }
        public AnimationClip AnimationClip { get; set; }

        /// <summary>
        /// Clip time in seconds; may be set directly to pose a paused (Manual) clip.
        /// </summary>
        public float TimeStamp { get; set; }

        /// <summary>
        /// Share of a Weighted or Additive clip; Absolute clips override at full strength.
        /// </summary>
        public float BlendWeight { get; set; }

        public float Speed { get; set; }
        public LoopType LoopType { get; set; }
        public PlaybackType PlaybackType { get; set; }
        public BlendType BlendType { get; set; }

        /// <summary>
        /// True once a non-looping clip has reached its end.
        /// </summary>
        public bool Ended { get; set; }

        // Crossfade factor (0 to 1) and its change per second; negative while fading out.
        internal float FadeWeight = 1.0f;
        internal float FadeSpeed = 0.0f;
        // +1 plays toward the end, -1 toward the start (Backward, or ping-pong on its way back).
        internal int Direction = 1;
    }
}
