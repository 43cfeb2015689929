/*
 * Turns mouse input into commands for a character controller. A right click sets a destination
 * from the clicked scene point, and a left click picks an entity from another army as the current
 * target. Update runs each frame: it turns the torso toward the target or the destination, fires
 * while a target is set, stops movement within one unit of the destination and then updates the
 * controller. Draw renders the current target again with a translucent red material to mark it.
 */
using System;
using EngineCore.Scene.Nodes;
using EngineCore.Rendering.Materials;
using EngineCore.Common.Cameras;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using MonsterShooter.Gameplay.Scene.Nodes;
using MonsterShooter.Gameplay.Entities;

namespace MonsterShooter.Input
{
	public class PointAndClickInputController
	{
        /// <summary>
        /// Starts at the player's position, so nothing moves until the first right click.
        /// </summary>
        Vector3 m_moveTarget;

        /// <summary>
        /// Null when no enemy is selected; it is cleared on Reset or once the target dies or is
        /// marked for deletion.
        /// </summary>
        EntityNode m_currentTarget;

        CharacterController m_controller;

        TransparentMaterial m_selectionMaterial;

        public PointAndClickInputController(CharacterController controller)
        {
            // Both texture paths are null, so the marker is only the color: red with alpha 50 and
            // gray ambient.
            m_selectionMaterial = new TransparentMaterial();
            m_selectionMaterial.DiffuseTexturePath = null;
            m_selectionMaterial.SpecularTexturePath = null;
            m_selectionMaterial.MaterialColor = new Color(Color.Red, 50);
            m_selectionMaterial.AmbientColor = Color.Gray;

            m_controller = controller;
            m_currentTarget = null;
            m_moveTarget = m_controller.PlayerNode.Position;
            m_controller.StopMove();

            // The material uses the player node's game and the scene's material manager, so
            // PlayerNode must already belong to a scene graph.
            m_selectionMaterial.Initialize(m_controller.PlayerNode.Game, m_controller.PlayerNode.SceneGraph.MaterialManager);
        }

        /// <summary>
        /// Обработка клика направо
        /// </summary>
        public void OnMouseRightClick(int x, int y)
        {
            m_moveTarget = m_controller.PlayerNode.SceneGraph.GetSelectionPoint(x, y, 0);
            m_controller.StartMove(m_moveTarget);
        }

        /// <summary>
        /// Обработка клика налево
        /// </summary>
        public void OnMouseLeftClick(int x, int y)
        {
            // Only nodes of type EntityNode are picked. A click on empty space or on a unit of the
            // player's own army leaves the previous target in place.
            INode targetNode = m_controller.PlayerNode.SceneGraph.SelectNodeFast(x, y, "EntityNode");
            EntityNode node = targetNode as EntityNode;
            if (node != null && node.EntitySettings.Army != m_controller.PlayerNode.EntitySettings.Army)
            {
                m_currentTarget = node;
            }
        }

        /// <summary>
        /// Обработка колёсика мыши
        /// </summary>
        public void OnMouseWheelDelta(int delta)
        {
            // A positive wheel delta passes true; zero or a negative delta passes false.
            m_controller.ChangeWeapon(delta > 0); 
        }

        /// <summary>
        /// Сброс
        /// </summary>
        public void Reset()
        {
            m_moveTarget = m_controller.PlayerNode.Position;
            m_currentTarget = null;
        }

        /// <summary>
        /// Обновить
        /// </summary>
        /// <param name="delta"></param>
        public void Update(float delta)
        {
            Vector3 targetDirection = (m_controller.PlayerNode.Position - m_moveTarget);
            if (m_currentTarget != null)
            {
                // While a target is set, the torso direction comes from the target's position
                // instead of the destination.
                targetDirection = m_controller.PlayerNode.Position - m_currentTarget.Position;
                // Fire is called on every Update while a target is set.
                m_controller.Fire(0);

                // The dead target is cleared after this frame's shot and direction are already
                // taken, so firing stops from the next frame.
                if (m_currentTarget.Health <= 0 || m_currentTarget.NeedToDelete)
                {
                    m_currentTarget = null;
                }
            }

            // Zeroing Y keeps the torso turning only in the horizontal plane. A target straight
            // above or below gives a zero vector, which is not normalized, and the torso direction
            // is left unchanged.
            targetDirection.Y = 0;
            if (targetDirection != Vector3.Zero)
            {
                targetDirection.Normalize();
                m_controller.SetTorsoDirection(targetDirection);
            }

            // The squared distance is compared with 1, so movement stops within one unit with no
            // square root; a distance of 0.9 gives 0.81 and stops.
            float targetDistanceSquared = (m_controller.PlayerNode.Position - m_moveTarget).LengthSquared();
            if (targetDistanceSquared < 1)
            {
                m_controller.StopMove();
            }

            // The controller runs after this frame's fire, direction and stop commands are set.
            m_controller.Update(delta);
        }

        /// <summary>
        /// Отрисовка
        /// </summary>
        public void Draw(IGameCamera camera)
        {
            if (m_currentTarget == null)
            {
                return;
            }

            // The target's own material is swapped in only for this extra render and then
            // restored, so its normal drawing is unchanged.
            IMaterial oldMaterial = m_currentTarget.Material;
            m_currentTarget.Material = m_selectionMaterial;
            m_currentTarget.Render(camera);
            m_currentTarget.Material = oldMaterial;
        }
    }
}
