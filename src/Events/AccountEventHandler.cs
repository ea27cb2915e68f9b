// ReSharper disable CheckNamespace

namespace belreren.Events;

/// <summary>
/// Handler signature pairing the raising object with an AccountEventArgs argument.
/// </summary>
public delegate void AccountEventHandler(object sender, AccountEventArgs e);
