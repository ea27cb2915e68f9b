// ReSharper disable CheckNamespace
// ReSharper disable UnusedMember.Global
// ReSharper disable UnusedAutoPropertyAccessor.Global
// ReSharper disable MemberCanBePrivate.Global

namespace belreren.Controls.Subtitles;

/// <summary>
/// Handler signature taking the raising object and a DownloadedSubEventArgs, following the standard
/// .NET event pattern.
/// </summary>
public delegate void DownloadedSubEventHandler(object sender, DownloadedSubEventArgs e);
