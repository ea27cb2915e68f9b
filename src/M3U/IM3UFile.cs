/*
 * Contract for turning playlist sources into lists of M3UEntry: a local file, a URL fetched with a
 * given user agent, or a stream that is already open. It also has a user-info lookup that may
 * return null. Every method is asynchronous and takes a CancellationToken, so long downloads or
 * parses can be stopped.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;

namespace belreren.M3U;

public interface IM3UFile
{
    #region Public Methods and Operators

    /// <summary>
    /// Parses a M3U file and returns M3U entries.
    /// </summary>
    /// <returns>
    /// List of M3U entries.
    /// </returns>
    Task<List<M3UEntry>> LoadFromFileAsync(string file, CancellationToken ct);

    /// <summary>
    /// Parses http stream and returns M3U entries.
    /// </summary>
    /// <returns>
    /// List of M3U entries.
    /// </returns>
    Task<List<M3UEntry>> LoadFromUrlAsync(string url, string userAgent, CancellationToken ct);

    /// <summary>
    /// Parses a M3U stream and returns entries.
    /// </summary>
    Task<List<M3UEntry>> LoadFromStreamAsync(Stream stream, CancellationToken ct);

    /// <summary>
    /// Gets user info.
    /// </summary>
    Task<MagUserInfo?> GetUserInfoAsync(string url, string userAgent, CancellationToken ct);

    #endregion
}
