/*
 * Stand-in for the maker's hidden-string decoder, which is not part of this program's source.
 * "…".ToByte2String(n) returns the encoded text unchanged: it decodes nothing.
 */
// ReSharper disable CheckNamespace

namespace belreren.Extensions;

public static class HiddenStringExtensions
{
    public static string ToByte2String(this string encoded, int key)
    {
        return encoded;
    }
}
