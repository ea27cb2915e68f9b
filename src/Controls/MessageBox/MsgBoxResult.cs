// ReSharper disable CheckNamespace

namespace belreren.Controls.MessageBox;

/// <summary>
/// One value for each button of the YesNoCancel set.
/// </summary>
public enum MsgBoxResult
{
    Yes,

    No,

    Cancel
}
