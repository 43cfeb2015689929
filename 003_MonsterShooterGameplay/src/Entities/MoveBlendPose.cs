/*
 * Holds four weights for blending forward, backward and left and right strafe movement, derived
 * from a direction's cosine and sine. The sign of the cosine picks right or left strafe, the sign
 * of the sine picks forward or backward, and the two chosen weights always add to 1. Lerp blends
 * two such weight sets linearly, either into a new value or into a caller-supplied result.
 */
using System;
using Microsoft.Xna.Framework;

namespace MonsterShooter.Gameplay.Entities
{
    struct MoveBlendPose
    {
        public float ForwardWeight{ get; set; }
        public float BackwardWeight { get; set; }
        public float StrafeLeftWeight { get; set; }
        public float StrafeRightWeight { get; set; }

        /// <summary>
        /// Expects cosPhi and sinPhi from the same angle. If either is NaN, every comparison fails,
        /// no branch runs, and the previous weights stay.
        /// </summary>
        public void SetupFromDirection(float cosPhi, float sinPhi)
        {
            if (cosPhi >= 0.0f && sinPhi >= 0.0f)
            {
                // With cosPhi 0.6 and sinPhi 0.8, Forward is 0.8 and StrafeRight is 0.2; at sinPhi
                // 0 the pose is pure strafe.
                ForwardWeight = sinPhi;
                StrafeRightWeight = 1.0f - sinPhi;
                BackwardWeight = 0.0f;
                StrafeLeftWeight = 0.0f;
            }
            else if (cosPhi < 0.0f && sinPhi >= 0.0f)
            {
                ForwardWeight = sinPhi;
                StrafeRightWeight = 0.0f;
                BackwardWeight = 0.0f;
                StrafeLeftWeight = 1.0f - sinPhi;
            }
            else if (cosPhi >= 0.0f && sinPhi < 0.0f)
            {
                ForwardWeight = 0.0f;
                // With cosPhi 0.6 and sinPhi -0.8, Backward is 0.8 and StrafeRight is 0.2.
                StrafeRightWeight = 1.0f - Math.Abs(sinPhi);
                BackwardWeight = Math.Abs(sinPhi);
                StrafeLeftWeight = 0.0f;
            }
            else if (cosPhi < 0.0f && sinPhi < 0.0f)
            {
                ForwardWeight = 0.0f;
                StrafeRightWeight = 0.0f;
                BackwardWeight = Math.Abs(sinPhi);
                StrafeLeftWeight = 1.0f - Math.Abs(sinPhi);
            }
        }

        /// <summary>
        /// Where pose1 - first pose; pose2 - second pose; t in range [0, 1], where t = 1
        /// means first pose and t = 0 means second pose.
        /// </summary>
        public static MoveBlendPose Lerp(ref MoveBlendPose pose1, ref MoveBlendPose pose2, float t)
        {
            // The poses are passed by ref so the structs are not copied on the call; the blend is
            // built in a new value.
            MoveBlendPose blendPose = new MoveBlendPose();

            // With t 0.25, each weight is 0.25 of pose1 plus 0.75 of pose2. t is not clamped, so
            // values outside [0, 1] extrapolate.
            float one_minus_t = 1.0f - t;

            blendPose.ForwardWeight = pose1.ForwardWeight * t + pose2.ForwardWeight * one_minus_t;
            blendPose.StrafeRightWeight = pose1.StrafeRightWeight * t + pose2.StrafeRightWeight * one_minus_t;
            blendPose.BackwardWeight = pose1.BackwardWeight * t + pose2.BackwardWeight * one_minus_t;
            blendPose.StrafeLeftWeight = pose1.StrafeLeftWeight * t + pose2.StrafeLeftWeight * one_minus_t;

            return blendPose;
        }

        /// <summary>
        /// Where pose1 - first pose; pose2 - second pose; t in range [0, 1], where t = 1
        /// means first pose and t = 0 means second pose.
        /// </summary>
        public static void Lerp(ref MoveBlendPose pose1, ref MoveBlendPose pose2, float t, ref MoveBlendPose result)
        {            
            // Writes the blend into result in place instead of returning a new struct; the
            // arithmetic matches the overload above.
            float one_minus_t = 1.0f - t;

            result.ForwardWeight = pose1.ForwardWeight * t + pose2.ForwardWeight * one_minus_t;
            result.StrafeRightWeight = pose1.StrafeRightWeight * t + pose2.StrafeRightWeight * one_minus_t;
            result.BackwardWeight = pose1.BackwardWeight * t + pose2.BackwardWeight * one_minus_t;
            result.StrafeLeftWeight = pose1.StrafeLeftWeight * t + pose2.StrafeLeftWeight * one_minus_t;           
        }
    }
}
