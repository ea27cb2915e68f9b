// ReSharper disable CheckNamespace

namespace belreren.Pages.VideoPlayer;

/// <summary>
/// Repeat mode of the player page. The value is what ConfigMng.RepeatMode stores: 0 off,
/// 1 replays the current entry, 2 moves on to the next one.
/// </summary>
public enum RepeatModeKind
{
    Off,
    One,
    All
}

/// <summary>
/// The list the playing entry came from. None (the default) leaves playback stopped at the end.
/// </summary>
public enum PlayerListContent
{
    None,
    LiveView,
    VodView,
    SeriesView,
    FavoriteView
}
