/*
 * Fixed texts written to the log.
 */
// ReSharper disable CheckNamespace

namespace belreren.Config;

public static class AppResources
{
    public const string Error = "Error";
}
