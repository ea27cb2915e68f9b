/*
 * Fixed strings of the player: mpv option names and values, the keys of the programme-guide days,
 * and text formats.
 */
// ReSharper disable CheckNamespace
// ReSharper disable InconsistentNaming

namespace belreren.Config;

public static class ConstantStrings
{
    public const string MpvVideoOutPut = "vo";
    public const string MpvVideoOutPutGpu = "gpu";
    public const string AudioOutPut = "ao";
    public const string MpegTs = "mpegts";

    /// <summary>
    /// The "series" value of a portal link request that is not an episode.
    /// </summary>
    public const string NoSeries = "";

    /// <summary>
    /// Keys of the guide days: today, yesterday, two and three days ago.
    /// </summary>
    public const string EpgNameToday = "Today";
    public const string EpgNameYesterday = "Yesterday";
    public const string EpgNameAfterYesterday = "AfterYesterday";
    public const string EpgNameOldYesterday = "OldYesterday";

    public const string Format_dd_mm_yyyy = "dd.MM.yyyy";
    public const string DoubleUnderScore = "__";
}
