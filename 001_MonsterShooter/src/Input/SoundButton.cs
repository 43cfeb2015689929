/*
 * A button that plays a click sound whenever the mouse is pressed on it. On each press it takes
 * the sound ID from the current GUI config, looks it up in the resource manager as a sound, and
 * plays the resulting name through the engine.
 */
using EngineCore.Scene.Nodes;
using TomShane.Neoforce.Controls;
using EngineCore.Common;
using EngineCore.Common.Resources;

using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Scene.Nodes;
using MonsterShooter.Gameplay.Entities.Upgrades;
using MonsterShooter.Gameplay.Entities;

namespace MonsterShooter.Input
{
    class SoundButton : Button
    {
        private ResourceManager m_resourceManager;
        public SoundButton(Manager manager, ResourceManager resourceManager) : base(manager)
        {
            m_resourceManager = resourceManager;
            MouseDown += new MouseEventHandler(SoundButton_MouseDown);
        }

        void SoundButton_MouseDown(object sender, MouseEventArgs e)
        {
            // The lookup runs on every press, so the current config is read at click time.
            string soundName = (string)m_resourceManager.GetObject(GameConfig.CurrentConfig.GUIPrefabs.ClickedButtonSoundID, "Sound");
            EngineHelper.PlaySound(soundName);
        }
    }
}
