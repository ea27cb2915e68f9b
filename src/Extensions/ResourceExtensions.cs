/*
 * "key".RES(): the text for a language key, through LanguageManager.
 */
using belreren.Language;

// ReSharper disable CheckNamespace

namespace belreren.Extensions;

public static class ResourceExtensions
{
    public static string RES(this string key)
    {
        return LanguageManager.GetLanguageValue(key);
    }
}
