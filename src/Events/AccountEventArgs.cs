/*
 * Event data pairing an Account with an optional FrameworkElement, which is null when omitted;
 * neither changes after construction.
 */
using System;
using System.Windows;
using belreren.Classes;

namespace belreren.Events
{
    public class AccountEventArgs : EventArgs
    {
        public AccountEventArgs(Account account, FrameworkElement element = null)
        {
            Acc = account;
            Element = element;
        }

        public Account Acc { get; private set; }

        public FrameworkElement Element { get; private set; }
    }
}
