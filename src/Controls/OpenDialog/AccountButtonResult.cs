// ReSharper disable CheckNamespace

namespace belreren.Controls.OpenDialog;
/// <summary>
/// Result for account buttons
/// </summary>
public enum AccountButtonResult
{
    /// <summary>
    /// Yes
    /// </summary>
    Yes,

    /// <summary>
    /// No
    /// </summary>
    No,

    /// <summary>
    /// Cancel
    /// </summary>
    Cancel
}
