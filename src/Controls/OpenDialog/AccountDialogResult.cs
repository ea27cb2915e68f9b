/*
 * What AddAccountDialog.Show returns: the button pressed and, for Yes, the account entered.
 */
using belreren.Classes;

// ReSharper disable CheckNamespace

namespace belreren.Controls.OpenDialog;

public class AccountDialogResult
{
    public AccountDialogResult(AccountButtonResult result, Account account)
    {
        Result = result;
        Account = account;
    }

    public AccountButtonResult Result { get; }

    public Account Account { get; }
}
