/*
 * A command that runs an Action and can always execute.
 */
using System;

// ReSharper disable CheckNamespace

namespace belreren.Classes;

public class RelayCommand : IRelayCommand
{
    private readonly Action _execute;

    public RelayCommand(Action execute)
    {
        _execute = execute;
    }

    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter) => true;

    public void Execute(object parameter) => _execute();

    public void NotifyCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
