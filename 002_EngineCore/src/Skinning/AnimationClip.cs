/*
 * Holds per-bone keyframe tracks keyed by int, together with a duration, in fields the XNA content
 * serializer reads and writes. NumFrames is the length of the longest rotation track. Merge fills
 * in bones the clip lacks from another clip.
 */
using System;
using System.Collections.Generic;

namespace EngineCore.Skinning
{
    public class AnimationClip
    {
        [Microsoft.Xna.Framework.Content.ContentSerializer]
        public TimeSpan Duration;
        [Microsoft.Xna.Framework.Content.ContentSerializer]
        public int NumFrames;

        [Microsoft.Xna.Framework.Content.ContentSerializer]
        public Dictionary<int, BoneClip> BoneClips;

       /// <summary>
       /// With rotation tracks of 10 and 24 entries, NumFrames becomes 24; an empty dictionary
       /// leaves it at 0.
       /// </summary>
       public  AnimationClip(TimeSpan duration, Dictionary<int, BoneClip> boneClips)
        {
            Duration = duration;
            BoneClips = boneClips;
            NumFrames = 0;
            foreach (BoneClip clip in boneClips.Values)
            {
                if (clip.Rotations.Length > NumFrames)
                {
                    NumFrames = clip.Rotations.Length;
                }
            }
        }
       /// <summary>
       /// Leaves BoneClips null and NumFrames 0.
       /// </summary>
       private AnimationClip()
       {

       }

       /// <summary>
       /// Keeps the longer duration and adds a copy of each bone missing here; existing bones are
       /// kept. NumFrames is not recomputed.
       /// </summary>
       public void Merge(AnimationClip clip)
       {
           if (this.Duration < clip.Duration)
           {
               this.Duration = clip.Duration;
           }
           foreach (KeyValuePair<int, BoneClip> bc in clip.BoneClips)
           {
               if (!this.BoneClips.TryGetValue(bc.Key, out _))
                   this.BoneClips.Add(bc.Key, bc.Value.Copy());
           }
       }
    }
}
