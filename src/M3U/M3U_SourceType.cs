// ReSharper disable CheckNamespace

namespace belreren.M3U;

/// <summary>
/// What a playlist holds, as M3UHelpers.AnalyzeM3UData reads it from the addresses of its entries.
/// </summary>
public enum M3U_SourceType
{
    Live,

    VOD,

    Series
}
