// Stand-in for the Oops.Xna.Framework library: the game imports these namespaces but uses nothing
// from them. C# has no empty namespaces, so each holds one internal placeholder type.
namespace Oops.Xna.Framework
{
    internal static class FrameworkPlaceholder
    {
    }
}

namespace Oops.Xna.Framework.Rendering
{
    internal static class RenderingPlaceholder
    {
    }
}

namespace Oops.Xna.Framework.Utils
{
    internal static class UtilsPlaceholder
    {
    }
}

namespace Oops.Common
{
    internal static class CommonPlaceholder
    {
    }
}
