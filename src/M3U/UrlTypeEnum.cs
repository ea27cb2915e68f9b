// ReSharper disable CheckNamespace

namespace belreren.M3U;

/// <summary>
///     Possible types of urls
/// </summary>
public enum UrlTypeEnum
{
    /// <summary>
    /// Live is value zero, so it is the default when unset.
    /// </summary>
    Live,

    Vod,

    Series,

    TvArchive,

    Clipboard
}
