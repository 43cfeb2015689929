/*
 * Enumerates common scene events; Delete is 0 and the rest count up from it.
 */
namespace EngineCore.Scene.Events {
    public enum CommonGameEvents {
        Delete = 0,
        Move,
        Rotate,
        Collision,
        SetGlobalAmbient
    }
}
