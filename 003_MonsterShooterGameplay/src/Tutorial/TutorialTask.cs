/*
 * Holds one tutorial step: a localization id for its text plus begin, end and completion
 * callbacks.
 */
using Microsoft.Xna.Framework;

namespace MonsterShooter.Gameplay.Tutorial
{
    public class TutorialTask
    {
        public string DescriptionID { get; set; }  
        public OnTaskBegin OnTaskBegin;
        public OnTaskEnd OnTaskEnd;        
        public IsTaskDone IsTaskDone;       
    }
}
