// ReSharper disable CheckNamespace

namespace belreren.Controls.MessageBox;

public enum MsgBoxButtons
{
    /// <summary>
    /// The only button set here; it pairs with MsgBoxResult's three values.
    /// </summary>
    YesNoCancel
}
