/*
 * Gives the text shown to the user for a language key (or a numbered text), read from the
 * language file Language/en.json that is built into the program as a resource. A key that the
 * file does not hold comes back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Windows;

// ReSharper disable CheckNamespace

namespace belreren.Language;

public static class LanguageManager
{
    private static Dictionary<string, string> _values;

    public static string GetLanguageValue(string key)
    {
        _values ??= Load();
        return _values.TryGetValue(key, out var value) ? value : key;
    }

    public static string GetLanguageValue(int id)
    {
        return GetLanguageValue(id.ToString(CultureInfo.InvariantCulture));
    }

    private static Dictionary<string, string> Load()
    {
        using var stream = Application.GetResourceStream(new Uri("pack://application:,,,/Language/en.json", UriKind.Absolute))!.Stream;
        return JsonSerializer.Deserialize<Dictionary<string, string>>(stream);
    }
}
