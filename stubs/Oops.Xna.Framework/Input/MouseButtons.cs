// Stand-in for Oops.Xna.Framework.Input.MouseButtons (Oops.Xna.Framework library), written from
// this repo's calls only.
namespace Oops.Xna.Framework.Input
{
    /// <summary>
    /// The mouse buttons the input service reports.
    /// </summary>
    public enum MouseButtons
    {
        Left,
        Right,
        Middle
    }
}
