/*
 * Extends ICommand with a way to make bound controls query CanExecute again, and adds a generic
 * variant whose CanExecute and Execute take a typed parameter. T is contravariant, so a command
 * for object can serve callers typed to string.
 */
using System.Windows.Input;

// ReSharper disable CheckNamespace

namespace belreren.Classes;

public interface IRelayCommand: ICommand
{
    #region Public Methods and Operators

    /// <summary>
    /// Notifies the command that its CanExecute state should be reevaluated
    /// </summary>
    void NotifyCanExecuteChanged();

    #endregion
}

/// <inheritdoc />
public interface IRelayCommand<in T> : IRelayCommand
{
    #region Public Methods and Operators

    /// <summary>
    /// Determines whether the command can be executed with the given parameter, typed as <typeparamref name="T" />.
    /// </summary>
    bool CanExecute(T parameter);

    /// <summary>
    /// Executes the command with the given parameter, typed as <typeparamref name="T" />.
    /// </summary>
    void Execute(T parameter);

    #endregion
}
