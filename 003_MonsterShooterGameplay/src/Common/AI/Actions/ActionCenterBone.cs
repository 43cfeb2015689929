/*
 * Turns a skinned bone back, little by little, toward the node's own facing. Process turns the
 * bone's local direction into world space and flattens it and the node's direction onto the
 * horizontal plane. While the two differ by more than the EngineHelper.CosEps tolerance, it
 * rotates the bone in world space about Y by turn speed times delta, toward the node's facing.
 */
using System;
using System.Collections.Generic;
using EngineCore.Common.AI;
using EngineCore.Common;
using EngineCore.Skinning;
using EngineCore.Scene;
using EngineCore.Scene.Nodes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonsterShooter.Gameplay.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    public class ActionCenterBone : FSMAction
    {
        private EntityNode m_node;
        private String m_boneName;
        /// <summary>
        /// Passed by ref to GetWorldBoneDirection on every update.
        /// </summary>
        private Vector3 m_boneLocalDirection;
        /// <summary>
        /// Copied from EntitySettings.TurnSpeed in the constructor.
        /// </summary>
        private float m_turnSpeed;

        public EntityNode Node
        {
            get { return m_node; }
            set { m_node = value; }
        }

        public String BoneName
        {
            get { return m_boneName; }
            set { m_boneName = value; }
        }

        public Vector3 BoneLocalDirection
        {
            get { return m_boneLocalDirection; }
            set { m_boneLocalDirection = value; }
        }

        public ActionCenterBone(EntityNode node, String boneName, Vector3 boneLocalDirection)
        {
            m_node = node;
            m_boneLocalDirection = boneLocalDirection;
            m_boneName = boneName;
            m_turnSpeed = node.EntitySettings.TurnSpeed;
        }

        public override void Process(float delta, IDictionary<string, Object> variables)
        {
            if (m_node == null)
            {
                return;
            }

            if (!m_node.Model.IsSkinned)
            {
                return;
            }

            // for skinned
            AnimationPlayer player = m_node.Model.AnimationPlayer;

            Vector3 boneDirection = Vector3.Zero;
            // m_boneLocalDirection is the bone's local direction, turned into world space in
            // boneDirection.
            player.GetWorldBoneDirection(m_boneName, ref boneDirection, ref m_boneLocalDirection);

            // Heights are dropped from both directions so that only yaw is compared.
            boneDirection.Y = 0;

            Vector3 currentDirection = Vector3.Zero;
            m_node.GetDirection(out currentDirection);

            currentDirection.Y = 0;
            // The side the node's facing lies on, seen from the bone direction, signs the rotation
            // so the bone turns toward the body.
            int orientation = EngineHelper.GetOrientation(ref boneDirection, ref currentDirection);

            // CosEps sets the tolerance within which the bone counts as centered and stops
            // turning.
            if (!EngineHelper.CheckAngleInRange(ref boneDirection, ref currentDirection, EngineHelper.CosEps))
            {
                player.UpdateUserBoneWorldRotation(m_boneName, 0, m_turnSpeed * delta * orientation, 0);
            }
        }
    }
}
