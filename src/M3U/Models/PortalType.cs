// ReSharper disable CheckNamespace

namespace belreren.M3U.Models;

/// <summary>
/// None is the last member, so default(PortalType) is Mac, not None.
/// </summary>
public enum PortalType
{
    Mac,
    UserPass,
    Playlist,
    None
}
