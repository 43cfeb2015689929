namespace MonsterShooter.Gameplay.Tutorial
{
    using PlayerEntity = MonsterShooter.Gameplay.Entities.PlayerEntity;

    using GameMenuBase  = EngineCore.GUI.GameMenuBase;
    using GameObject    = EngineCore.Scene.GameObject;
	using KeyboardHelper = EngineCore.Common.Input.KeyboardHelper;
	using GameKeys = EngineCore.Common.Input.GameKeys;

    using Label         = TomShane.Neoforce.Controls.Label;
    using Image         = TomShane.Neoforce.Controls.Image;
    using Control       = TomShane.Neoforce.Controls.Control;
    using EventArgs     = TomShane.Neoforce.Controls.EventArgs;
	using MouseEventArgs     = TomShane.Neoforce.Controls.MouseEventArgs;
	using Manager = TomShane.Neoforce.Controls.Manager;
	using KeyEventArgs = TomShane.Neoforce.Controls.KeyEventArgs;
	
	using TutorialMessageBox = MonsterShooter.Gameplay.Common.GUI.TutorialMessageBox;
	using WindowClosingTask = MonsterShooter.Gameplay.Tutorial.Tasks.WindowClosingTask;

    using Color           = Microsoft.Xna.Framework.Color;
    using ParticleHandler = EngineCore.Scene.Particles.ParticleManager;
    using Emitter         = EngineCore.Scene.Particles.ParticleEmitter;
	using Panel = TomShane.Neoforce.Controls.Panel;
    using Rectangle = Microsoft.Xna.Framework.Rectangle;
	using TutorialTask = MonsterShooter.Gameplay.Tutorial.Tasks.TutorialTask;

    //---------------------------------------------------
    public delegate bool IsTaskDone (); 
    /// <summary>
    /// Tells whether the tutorial moves on to the next task.
    /// </summary>
    public delegate bool ShouldNextTask ();  
    /// <summary>
    /// Runs when a tutorial task starts.
    /// </summary>
    public delegate void OnTaskBegin ();
    /// <summary>
    /// Runs when a tutorial task ends.
    /// </summary>
    public delegate void OnTaskEnd ();   
    
    //---------------------------------------------------
    public enum TutorialHighlighterDirection
    {
        /// <summary>
        /// The highlighter's direction of motion, named as from-to.
        /// </summary>
        UpDown,
        DownUp,
        LeftRight,
        RightLeft,
    }
}
