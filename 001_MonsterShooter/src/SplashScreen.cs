namespace MonsterShooter
{
    /// <summary>
    /// The loading form that MonsterShooterGame.Initialize shows on its own thread while it
    /// loads; Application.Exit ends it. On the Windows Forms stand-in it opens no window.
    /// </summary>
    public class SplashScreen : System.Windows.Forms.Form
    {
    }
}
