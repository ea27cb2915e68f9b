// Stand-in for two namespaces of the mpv wrapper library that the player page imports but takes no type
// from. A namespace of a referenced assembly exists only if it holds a type, so each holds an internal
// marker, which nothing uses.
namespace libmpv.OpenGL
{
    internal static class NamespaceMarker
    {
    }
}

namespace libmpv.Windows
{
    internal static class NamespaceMarker
    {
    }
}
