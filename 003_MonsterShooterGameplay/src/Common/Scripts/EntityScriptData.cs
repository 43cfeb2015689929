/*
 * Bundles two NLua function references, InitFunc and UpdateFunc, as public fields with no logic of
 * its own; each stays null until assigned.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Entities;
using NLua;
using MonsterShooter.Gameplay.Common.Resources;
using MonsterShooter.Gameplay.Entities.Weapons;
using EngineCore.Common.Serialization;
using System.Xml.Serialization;

namespace MonsterShooter.Gameplay.Common.Scripts
{
    public class EntityScriptData
    {
        public LuaFunction InitFunc;
        public LuaFunction UpdateFunc;
    }
}
