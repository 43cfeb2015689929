/*
 * Plays the entity's walk sound at its position each time the named walk animation loops. The work
 * happens in a handler for the animation blender's loop event, which the constructor subscribes
 * for skinned models. Process is empty, so the sound does not depend on the action being updated.
 */
using System;
using System.Collections.Generic;
using EngineCore.Common.AI;
using EngineCore.Common;
using EngineCore.Skinning;
using EngineCore.Scene;
using EngineCore.Scene.Nodes;
using Microsoft.Xna.Framework;
using MonsterShooter.Gameplay.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    public class ActionCheckWalkSound : FSMAction
    {
        private EntityNode m_node;
        private string m_walkAnimName;
        
        public ActionCheckWalkSound(EntityNode node, string walkAnimName)
        {
            m_node = node;
            m_walkAnimName = walkAnimName;

            if (m_node.Model.IsSkinned)
            {
                // Subscribed once for each instance and never removed in this class, so the
                // handler keeps firing for as long as the blender holds it.
                m_node.Model.AnimationPlayer.AnimationBlender.OnAnimationLoop += OnAnimationLoop;
            }
        }

        void OnAnimationLoop(object sender, EventArgs e)
        {
            // The blender passes the animation name as the sender, and loops of any other clip are
            // ignored.
            if ((string)sender != m_walkAnimName)
            {
                return;
            }

            EngineHelper.Create3DSound(m_node.EntitySettings.WalkSoundID,
                                       m_node.Position,
                                       m_node.Game,
                                       m_node.SceneGraph);
        }

        public override void Process(float delta, IDictionary<string, Object> variables)
        {
            // do nothing
        }
    }

}
