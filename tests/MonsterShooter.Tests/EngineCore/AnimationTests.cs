using System;
using System.Collections.Generic;
using EngineCore.Common.AI;
using EngineCore.Common.AI.Actions;
using EngineCore.Common.AI.Conditions;
using EngineCore.Skinning;
using Microsoft.Xna.Framework;
using Xunit;

namespace MonsterShooter.Tests.EngineCore
{
    /// <summary>
    /// The animation player as skinned models drive it, and entity state machines built as the
    /// Lua scripts build them.
    /// </summary>
    [Collection("Game")]
    public class AnimationTests
    {
        /// <summary>
        /// One-bone skeleton; "Walk" and "Death" move the bone from X 0 to 1 over one second (so
        /// its X shows the clip time), "Stand" holds it at X 2.
        /// </summary>
        private static AnimationPlayer CreatePlayer()
        {
            Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
            foreach (string name in new[] { "Walk", "Death" })
            {
                BoneClip move = new BoneClip(new[] { 0f, 1f }, new[] { Vector3.Zero, Vector3.UnitX },
                    new[] { Vector3.One, Vector3.One }, new[] { Quaternion.Identity, Quaternion.Identity });
                clips[name] = new AnimationClip(TimeSpan.FromSeconds(1), new Dictionary<int, BoneClip> { { 0, move } });
            }
            BoneClip hold = new BoneClip(new[] { 0f }, new[] { new Vector3(2, 0, 0) }, new[] { Vector3.One }, new[] { Quaternion.Identity });
            clips["Stand"] = new AnimationClip(TimeSpan.FromSeconds(1), new Dictionary<int, BoneClip> { { 0, hold } });
            return new AnimationPlayer(new SkinningData(clips, new List<Matrix> { Matrix.Identity }, new List<Matrix> { Matrix.Identity },
                new List<int> { -1 }, new Dictionary<string, int> { { "Root", 0 } }, new Dictionary<int, string> { { 0, "Root" } }));
        }

        private static float BoneX(AnimationPlayer player)
        {
            return player.GetWorldTransforms()[0].Translation.X;
        }

        [Theory]
        [InlineData(LoopType.Cycle, 0.75f, false)]
        [InlineData(LoopType.PingPong, 0.25f, false)]
        [InlineData(LoopType.None, 1.0f, true)]
        public void ClipAdvancesThenLoopsOrStops(LoopType loopType, float xAfterEnd, bool ended)
        {
            AnimationPlayer player = CreatePlayer();
            player.StartAnimation("Walk", 1, loopType, PlaybackType.Forward);

            player.Update(0.5f, Matrix.Identity);
            Assert.Equal(0.5f, BoneX(player), 3);

            // Past the end at 1.25, then on to 1.75.
            player.Update(0.75f, Matrix.Identity);
            player.Update(0.5f, Matrix.Identity);
            Assert.Equal(xAfterEnd, BoneX(player), 3);
            Assert.Equal(ended, player.AnimationBlender.IsAnimEnded("Walk"));
        }

        [Fact]
        public void CrossfadeBlendsIntoTheNewClip()
        {
            AnimationPlayer player = CreatePlayer();
            player.StartAnimation("Walk", 1, LoopType.Cycle, PlaybackType.Forward);
            player.Update(0.5f, Matrix.Identity);

            player.CrossfadeTo("Stand", 1, 1, LoopType.Cycle, PlaybackType.Forward);
            player.Update(0.5f, Matrix.Identity);
            // Half way: Walk (at its end, X 1) and Stand (X 2) weigh the same.
            Assert.Equal(1.5f, BoneX(player), 3);

            player.Update(0.5f, Matrix.Identity);
            Assert.Equal(2.0f, BoneX(player), 3);
            Assert.Equal("Stand", Assert.Single(player.AnimationBlender.BlendData).Name);
        }

        /// <summary>
        /// Counts its runs in the state machine's variables.
        /// </summary>
        private class CountAction : FSMAction
        {
            public override void Process(float delta, IDictionary<string, object> variables)
            {
                object count;
                variables.TryGetValue("Count", out count);
                variables["Count"] = (count == null ? 0 : (int)count) + 1;
            }
        }

        [Fact]
        public void StateMachineFollowsConditionsAndRunsActions()
        {
            AnimationPlayer anim = CreatePlayer();
            FSMState walk = new FSMState("Walk");
            FSMState dying = new FSMState("Dying");
            FSMState gone = new FSMState("Gone");
            walk.Actions.Add(new CountAction());
            FSMTransition die = new FSMTransition(dying);
            die.Conditions.Add(new ConditionTimer(0.5f));
            die.Actions.Add(new ActionStartAnimation(anim, "Death", 1, LoopType.None, PlaybackType.Forward));
            walk.Transitions.Add(die);
            ConditionCheckForAnimationsEnd deathEnded = new ConditionCheckForAnimationsEnd(anim);
            deathEnded.AnimationNames.Add("Death");
            FSMTransition vanish = new FSMTransition(gone);
            vanish.Conditions.Add(deathEnded);
            dying.Transitions.Add(vanish);
            FSM fsm = new FSM();
            fsm.AddState(walk);

            List<string> states = new List<string>();
            for (int frame = 0; frame < 9; frame++)
            {
                fsm.Update(0.25f);
                anim.Update(0.25f, Matrix.Identity);
                states.Add(fsm.CurrentState.Name);
            }

            // The timer fires after its wait has passed; the one-second Death clip started by the
            // transition then has to end before the entity is gone.
            Assert.Equal(new[] { "Walk", "Walk", "Walk", "Dying", "Dying", "Dying", "Dying", "Dying", "Gone" }, states);
            Assert.Equal(4, fsm.Variables["Count"]);
        }
    }
}
