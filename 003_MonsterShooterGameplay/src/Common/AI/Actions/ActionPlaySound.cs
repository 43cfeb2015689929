using System.Collections.Generic;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using MonsterShooter.Gameplay.Scene.Nodes;
using EngineCore.Common.AI;
using EngineCore.Scene.Nodes;
using EngineCore.Common;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    #region ActionPlaySound

    public class ActionPlaySound : FSMAction
    {
        #region Properties

        public EntityNode Node { get; private set; }
        public string SoundID { get; private set; }
        public bool Attach { get; private set; }

        #endregion

        #region Constructor

        public ActionPlaySound(EntityNode node, string soundID, bool attach)
        {
            Node = node;
            SoundID = soundID;
            Attach = attach;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Each call creates a new sound, so running this action every frame starts a sound every
        /// frame.
        /// </summary>
        public override void Process(float delta, IDictionary<string, object> variables)
        {
            if (Node == null)
                return;

            // Attach chooses between a sound tied to the node and one placed at a copy of its
            // current position.
            if(Attach)
                EngineHelper.CreateAttachedSound(SoundID, Node, Node.Game, Node.SceneGraph);
            else
                EngineHelper.Create3DSound(SoundID, Node.Position, Node.Game, Node.SceneGraph);
        }

        #endregion
    }

    #endregion
}
