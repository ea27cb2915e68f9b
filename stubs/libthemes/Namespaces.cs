// Stand-in for a namespace of the theme library that the player page imports but takes no type
// from. A namespace of a referenced assembly exists only if it holds a type, so it holds an internal
// marker, which nothing uses.
namespace libthemes.UI
{
    internal static class NamespaceMarker
    {
    }
}
