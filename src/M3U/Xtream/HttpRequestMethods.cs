/*
 * Request verb choice of Get or Post; Get is zero, the default.
 */
namespace belreren.M3U.Xtream;

public enum HttpRequestMethods
{
    Get, Post
}
