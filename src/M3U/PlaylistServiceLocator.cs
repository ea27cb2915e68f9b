/*
 * Hands out the playlist service of the accounts that are not Xtream accounts: the MAC-portal
 * client.
 */
// ReSharper disable CheckNamespace

namespace belreren.M3U;

public static class PlaylistServiceLocator
{
    public static MagClient GetInstance()
    {
        return MagClient.Instance;
    }

    public static MagClient Instance()
    {
        return MagClient.Instance;
    }
}
