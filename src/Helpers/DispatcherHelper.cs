/*
 * Runs work on the UI thread of the application's dispatcher, either inline when the caller is
 * already there, queued without waiting, or queued and awaited.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

// ReSharper disable CheckNamespace

namespace belreren.Helpers;

public static class DispatcherHelper
{
    private static Dispatcher UiDispatcher => Application.Current.Dispatcher;

    /// <summary>
    /// Runs the action now on the UI thread, inline when already on it.
    /// </summary>
    public static void CheckInvokeOnUI(Action action)
    {
        if (UiDispatcher.CheckAccess())
            action();
        else
            UiDispatcher.Invoke(action);
    }

    /// <summary>
    /// Runs the action inline when already on the UI thread, else queues it without waiting.
    /// </summary>
    public static void CheckBeginInvokeOnUI(Action action)
    {
        if (UiDispatcher.CheckAccess())
            action();
        else
            UiDispatcher.BeginInvoke(action);
    }

    public static void InvokeOnUI(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
    {
        UiDispatcher.Invoke(action, priority);
    }

    public static Task RunAsyncOnUI(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
    {
        return UiDispatcher.InvokeAsync(action, priority).Task;
    }

    /// <summary>
    /// Queues an asynchronous delegate and completes when the task it returns has completed.
    /// </summary>
    public static Task RunAsyncOnUI(Func<Task> action, DispatcherPriority priority = DispatcherPriority.Normal)
    {
        return UiDispatcher.InvokeAsync(action, priority).Task.Unwrap();
    }

    /// <summary>
    /// Runs the delegate on the UI thread and awaits the task it returns.
    /// </summary>
    public static async Task InvokeSynchronouslyOnUI<T>(Func<T> action, DispatcherPriority priority = DispatcherPriority.Normal) where T : Task
    {
        var task = UiDispatcher.CheckAccess() ? action() : UiDispatcher.Invoke(action, priority);
        await task;
    }

    public static Task InvokeAsync(Action action)
    {
        return UiDispatcher.InvokeAsync(action).Task;
    }
}
