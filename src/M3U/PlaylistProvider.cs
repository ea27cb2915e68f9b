/*
 * Base of the playlist clients (XtreamClient).
 */
public abstract class PlaylistProvider
{
}
