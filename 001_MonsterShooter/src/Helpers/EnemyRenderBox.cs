/*
 * Shows one unit, picked by its entity settings ID, as a live 3D preview inside a GUI image box.
 * The constructor builds a private scene holding a camera, two white lights, a collision plane and
 * the single entity, all owned by this control. Each frame Update advances that scene and calls
 * Refresh so the control is redrawn, and DrawControl renders the scene before the base image box
 * draws. Dispose releases the scene, so the scene must not be used after it.
 */
using System.Linq;
using TomShane.Neoforce.Controls;
using EngineCore.Scene;
using EngineCore.Scene.Nodes;
using EngineCore.Common;
using EngineCore.Common.Cameras;
using EngineCore.Common.Resources;
using EngineCore.Rendering.Materials;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Scene.Nodes;
using MonsterShooter.Gameplay.Entities.Upgrades;
using MonsterShooter.Gameplay.Entities;

namespace MonsterShooter.Helpers
{
    public class EnemyRenderBox : ImageBox
    {
        /// <summary>
        /// Карта для рендера
        /// </summary>
        Map m_viewMap;

        /// <summary>
        /// Камера карты
        /// </summary>
        ArcCamera m_mapCamera;

        /// <summary>
        /// Создаёт рендерер конкретного юнита
        /// </summary>
        public EnemyRenderBox(Manager manager, int width, int height, string entitySettingsID, MaterialManager materialManager, ResourceManager resourceManager)
            : base(manager)
        {
            // The float casts keep the aspect ratio fractional: a 200 by 150 box gives 1.333,
            // where integer division would give 1 and stretch the image.
            m_mapCamera = new ArcCamera((float)width / (float)height, MathHelper.ToRadians(60));
            m_mapCamera.R = 8.5f;
            m_mapCamera.Alpha = 0;
            m_mapCamera.Lookup = Vector3.UnitY * 3.4f - Vector3.UnitZ;

            // The two lights sit at (30, 30, 30) and (30, -30, -30), opposite in Y and Z, so the
            // model is lit from above and from below.
            var firstLight = new LightNode();
            firstLight.Position = new Vector3(30, 30, 30);
            firstLight.Radius = 3000;
            firstLight.Falloff = 0.1f;
            firstLight.Color = Color.White;

            LightNode secondLight = new LightNode();
            secondLight.Position = new Vector3(30, -30, -30);
            secondLight.Radius = 3000;
            secondLight.Falloff = 0.1f;
            secondLight.Color = Color.White;

            m_viewMap = new Map();
            m_viewMap.SceneGraph.ActiveCamera = m_mapCamera;
            m_viewMap.EditorMode = false;
            m_viewMap.SceneGraph.FillGlowBuffer = false;
            // The camera is attached before Initialize, and the lights and nodes are added only
            // after it.
            m_viewMap.Initialize(manager.Game, materialManager, resourceManager);
            m_viewMap.SceneGraph.AddNode(firstLight);
            m_viewMap.SceneGraph.AddNode(secondLight);

            CollisionPlaneNode collPlane = new CollisionPlaneNode();
            collPlane.Initialize(manager.Game, m_viewMap.SceneGraph);
            m_viewMap.SceneGraph.AddNode(collPlane);

            EntityNode spawned = new EntityNode();
            spawned.EntitySettingsID = entitySettingsID;
            spawned.Position = Vector3.Zero;
            spawned.Rotate(0, MathHelper.ToRadians(135), 0);
            spawned.Initialize(manager.Game, m_viewMap.SceneGraph);

            // AddNode for the entity runs while EngineHelper.MainSoundBank is null; the previous
            // bank is put back right after, so only this call sees the null value.
            SoundBank oldSoundBank = EngineHelper.MainSoundBank;
            EngineHelper.MainSoundBank = null;
            m_viewMap.SceneGraph.AddNode(spawned);
            EngineHelper.MainSoundBank = oldSoundBank;
        }

        /// <summary>
        /// Обработка выгрузки
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Setting the field to null after disposing makes a second Dispose call skip the map.
            if (m_viewMap != null)
            {
                m_viewMap.Dispose();
                m_viewMap = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Отображение
        /// </summary>
        protected override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            // DebugDraw is a global setting; it is switched off only around this render and then
            // restored, so debug drawing in the main game is left as it was.
            bool oldDebugDrawValue = Config.DebugDraw;
            Config.DebugDraw = false;

            m_viewMap.Render();

            Config.DebugDraw = oldDebugDrawValue;

            base.DrawControl(renderer, rect, gameTime);
        }

        protected override void Update(GameTime gameTime)
        {
            m_viewMap.Update(gameTime);

            base.Update(gameTime);
            // Refresh is called on every update, so the preview is redrawn each frame and shows
            // the animated scene.
            Refresh();
        }
    }
}
