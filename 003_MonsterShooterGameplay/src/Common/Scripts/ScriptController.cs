/*
 * Wraps one NLua Lua state that every entity script shares. Initialize must run first: it loads
 * the engine and game assemblies into Lua and binds global names to CLR types, so script files can
 * build FSM states, actions and conditions. LoadScript then runs each script file in that same
 * state with the entity node exposed as the global this, and returns the script's Initialize and
 * Update functions in an EntityScriptData. Errors in either step are logged, not rethrown, and a
 * failed load returns null. Dispose releases the Lua state.
 */
using System;
using EngineCore.Common;
using NLua;
using Microsoft.Xna.Framework;
using MonsterShooter.Gameplay.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.Scripts
{
	/// <summary>
	/// Implements the XNA IGameComponent contract, so Initialize can be called through that
	/// interface like other components.
	/// </summary>
	public class ScriptController : IGameComponent
	{
		/// <summary>
		/// The single Lua state; all loaded scripts share its globals, so top-level globals defined
		/// by one script stay visible to scripts loaded after it.
		/// </summary>
		private Lua m_scriptEngine;

		/// <summary>
		/// The Lua state exists from construction, but the type globals exist only after Initialize
		/// has run.
		/// </summary>
		public ScriptController()
		{
			m_scriptEngine = new Lua();
		}

		#region IGameComponent Members

		public void Initialize()
		{
			try
			{
				// First script: luanet.load_assembly makes each assembly's types reachable from
				// Lua, then import_type binds global names to enum, vector and logging types;
				// BlendType, for example, becomes a global that scripts use to refer to that enum.
				string loadAssembliesScript = "luanet.load_assembly(\"EngineCore\");\n" +
				"luanet.load_assembly(\"MonoGame.Framework\");\n" +
				"luanet.load_assembly(\"MonsterShooter.Gameplay\");\n" +
                "BlendType = luanet.import_type(\"EngineCore.Skinning.BlendType\");\n" +
				"LoopType = luanet.import_type(\"EngineCore.Skinning.LoopType\");\n" +
				"PlaybackType = luanet.import_type(\"EngineCore.Skinning.PlaybackType\");\n" +
				"Vector3 = luanet.import_type(\"Microsoft.Xna.Framework.Vector3\");\n" +
				"GameLog = luanet.import_type(\"EngineCore.Common.GameLog\");\n" +
				"LogLevel = luanet.import_type(\"EngineCore.Common.LogLevel\");\n";

				// Second script binds the FSM classes and each listed action and condition type to
				// a global of the same short name; a type missing from this list has no global
				// name, and a script that uses it sees nil.
				string importTypesScript = "FSM = luanet.import_type(\"EngineCore.Common.AI.FSM\");\n" +
					"FSMState = luanet.import_type(\"EngineCore.Common.AI.FSMState\");\n" +
					"FSMAction = luanet.import_type(\"EngineCore.Common.AI.FSMAction\");\n" +
					"FSMTransition = luanet.import_type(\"EngineCore.Common.AI.FSMTransition\");\n" +
					"FSMRandomTransition = luanet.import_type(\"EngineCore.Common.AI.FSMRandomTransition\");\n" +
					"FSMCondition = luanet.import_type(\"EngineCore.Common.AI.FSMCondition\");\n" +
					"ActionStopAllAnimations = luanet.import_type(\"EngineCore.Common.AI.Actions.ActionStopAllAnimations\");\n" +
					"ActionCrossfadeToAnimation = luanet.import_type(\"EngineCore.Common.AI.Actions.ActionCrossfadeToAnimation\");\n" +
					"ActionCrossfadeToRandomAnimation = luanet.import_type(\"EngineCore.Common.AI.Actions.ActionCrossfadeToRandomAnimation\");\n" +
					"ActionDeleteNode = luanet.import_type(\"EngineCore.Common.AI.Actions.ActionDeleteNode\");\n" +
					"ActionScaleNode = luanet.import_type(\"EngineCore.Common.AI.Actions.ActionScaleNode\");\n" +
					"ActionStartAnimation = luanet.import_type(\"EngineCore.Common.AI.Actions.ActionStartAnimation\");\n" +
					"ActionStartAdditiveAnimation = luanet.import_type(\"EngineCore.Common.AI.Actions.ActionStartAdditiveAnimation\");\n" +
                    "ActionStartBlendedAnimation = luanet.import_type(\"EngineCore.Common.AI.Actions.ActionStartBlendedAnimation\");\n" + 
					"ConditionTimer = luanet.import_type(\"EngineCore.Common.AI.Conditions.ConditionTimer\");\n" +
					"ConditionNot = luanet.import_type(\"EngineCore.Common.AI.Conditions.ConditionNot\");\n" +
					"ConditionCheckForAnimationsEnd = luanet.import_type(\"EngineCore.Common.AI.Conditions.ConditionCheckForAnimationsEnd\");\n" +
					"ActionAddMoney = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionAddMoney\");\n" +
					"ActionDropMoney = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionDropMoney\");\n" +
					"ActionAimBone = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionAimBone\");\n" +
					"ActionCreateEntity = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionCreateEntity\");\n" +
					"ActionMoveToTarget = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionMoveToTarget\");\n" +
					"ActionTurnToTarget = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionTurnToTarget\");\n" +
					"ActionDropWeapon = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionDropWeapon\");\n" +
					"ActionDropWeapons = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionDropWeapons\");\n" +
					"ActionSpawnMonsters = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionSpawnMonsters\");\n" +
					"ActionSupport = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionSupport\");\n" +
					"ActionRemoveWeapon = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionRemoveWeapon\");\n" +
					"ActionRemoveWeapons = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionRemoveWeapons\");\n" +
					"ActionSetHealth = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionSetHealth\");\n" +
					"ActionSearchForTarget = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionSearchForTarget\");\n" +
					"ActionSearchForEntity = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionSearchForEntity\");\n" +
					"ActionFireToPoint = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionFireToPoint\");\n" +
					"ActionFireToTarget = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionFireToTarget\");\n" +
					"ActionFireToTargetFromMultipleWeapons = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionFireToTargetFromMultipleWeapons\");\n" +
					"ActionAttackMelee = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionAttackMelee\");\n" +
					"ActionAttackMelee2 = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionAttackMelee2\");\n" +
					"ActionGrabCrystals = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionGrabCrystals\");\n" +
					"ActionDamageAllEnemiesInRange = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionDamageAllEnemiesInRange\");\n" +
                    "ActionStopMovement = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionStopMovement\");\n" +
					"ActionPlayerMoveToPoint = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionPlayerMoveToPoint\");\n" + 
                    "ActionDeathPush = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionDeathPush\");\n" + 
                    "ActionExplode = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionExplode\");\n" +
                    "ActionControlBone = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionControlBone\");\n" +
                    "ActionCenterBone = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionCenterBone\");\n" +
					"ActionPlaySound = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionPlaySound\");\n" +
					"ActionCheckWalkSound = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionCheckWalkSound\");\n" +
					"ActionSearchForCrystals = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionSearchForCrystals\");\n" +
					"ActionBindToCrystal = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionBindToCrystal\");\n" +
					"ActionInitCrystal = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionInitCrystal\");\n" +
					"ActionCharacterFireToTarget = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionCharacterFireToTarget\");\n" +
					"ActionCharacterMoveToTarget = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionCharacterMoveToTarget\");\n" +
					"ActionCharacterStop = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionCharacterStop\");\n" +
					"ActionCharacterSearchForTarget = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionCharacterSearchForTarget\");\n" +
					"ActionHumanTurretFire = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionHumanTurretFire\");\n" +
					"ActionHumanTurretCheckWeapons = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.ActionHumanTurretCheckWeapons\");\n" +
					"ConditionTargetInSearchRadius = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Conditions.ConditionTargetInSearchRadius\");\n" +
					"ConditionTargetInRadius = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Conditions.ConditionTargetInRadius\");\n" +
					"ConditionTargetInFireAngle = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Conditions.ConditionTargetInFireAngle\");\n" +
					"ConditionTargetExist = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Conditions.ConditionTargetExist\");\n" +
					"ConditionNotAlive = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Conditions.ConditionNotAlive\");\n" +
					"ConditionSelected = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Conditions.ConditionSelected\");\n" +
					"RadiusType = luanet.import_type(\"MonsterShooter.Gameplay.Entities.RadiusType\");\n" +
					"HealthType = luanet.import_type(\"MonsterShooter.Gameplay.Entities.HealthType\");\n" +
					"AimAxis = luanet.import_type(\"MonsterShooter.Gameplay.Common.AI.Actions.AimAxis\");";

				// The assembly script runs first because import_type resolves type names against
				// assemblies already loaded into the Lua bridge.
				m_scriptEngine.DoString(loadAssembliesScript);
				m_scriptEngine.DoString(importTypesScript);

				// Reached only when both scripts ran without throwing.
				GameLog.WriteLine(LogLevel.Info, "ScriptComponent: Initialized");
			}
			catch (Exception ex)
			{
				// A failure is only logged, so the component stays in use; if the first script
				// fails the second never runs, and scripts see nil for every name that was not
				// bound.
				GameLog.WriteLine(LogLevel.Error, "ScriptComponent: Initialization error, details:");
				GameLog.WriteLine(LogLevel.Error, ex.ToString());
			}
		}

		#endregion

        /// <summary>
        /// Sets the field to null after disposing, so a second Dispose call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_scriptEngine != null)
            {
                m_scriptEngine.Dispose();
                m_scriptEngine = null;
            }
        }

		/// <summary>
		/// Runs the file at scriptPath in the shared state and returns its Initialize and Update
		/// functions, or null if loading or running the file threw.
		/// </summary>
		public EntityScriptData LoadScript(EntityNode node, string scriptPath)
		{
            
			try
			{
				// Logged at debug level before anything runs, so the path appears in the log even
				// when the file then fails.
				GameLog.WriteLine(LogLevel.Debug, "ScriptComponent: Loading script [" + scriptPath + "]");

				// Top-level code in the file can reach the entity node through the global this
				// while the file runs.
				m_scriptEngine["this"] = node;
				// The previous script's functions are cleared, so a script that defines no
				// Initialize or Update gets none.
				m_scriptEngine["Initialize"] = null;
				m_scriptEngine["Update"] = null;
				// DoFile executes the whole file at once; any definitions of Initialize and Update
				// replace the nil globals set just above.
				m_scriptEngine.DoFile(scriptPath);
				// Cleared after the run so the Lua state no longer holds a reference to the node
				// once loading has finished.
				m_scriptEngine["this"] = null;

				// Globals are looked up right after this file runs.
				return new EntityScriptData()
				{
					InitFunc = m_scriptEngine.GetFunction("Initialize"),
					UpdateFunc = m_scriptEngine.GetFunction("Update"),
				};
			}
			catch (Exception ex)
			{
				// The exception is logged with its full text, then control falls through to return
				// null.
				GameLog.WriteLine(LogLevel.Error, "ScriptComponent: Error while loading script [" + scriptPath + "], details:");
				GameLog.WriteLine(LogLevel.Error, ex.ToString());
			}

			// Reached only after an exception, so null here always means the script could not be
			// loaded or run.
			return null;
		}
	}
}
