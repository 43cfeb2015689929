namespace MonsterShooter.Gameplay.Common.GUI
{
    //---------------------------------------------------
    /// <summary>
    /// A click callback that takes no button or ID.
    /// </summary>
    public delegate void GameButtonGUIClick ();    
	
    //---------------------------------------------------
    public enum GameButtonState
    {
        Normal,
        /// <summary>
        /// Charging sits apart from Normal, presumably while a button can't be used yet.
        /// </summary>
        Charging,
        /// <summary>
        /// Ready is a button that is not recharging; Selected (airstrike armed or just used)
        /// recharges like Charging.
        /// </summary>
        Ready = Normal,
        Selected = Charging,
    }

    public enum AirStrikeButtonState
    {
        Active,
        Hovered,
    }

    public enum GameMouseState
    {
        /// <summary>
        /// Released marks the step between Down and Up.
        /// </summary>
        Up,
        Released,
        Down,
    }
}
