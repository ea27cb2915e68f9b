// Stand-in for the maker's hidden-string table, which is not part of this program's source.
// It returns the number it is given as invariant text: never a real string, never a decoder.
using System.Globalization;

public static class StringResources
{
    public static string GetString(int n)
    {
        return n.ToString(CultureInfo.InvariantCulture);
    }
}
