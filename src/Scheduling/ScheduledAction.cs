// ReSharper disable CheckNamespace

namespace belreren.Scheduling;

/// <summary>
/// None is what CheckSchedules returns when nothing is due.
/// </summary>
public enum ScheduledAction
{
    None = 0,

    StartRecording = 1,

    StopRecording = 2,

    PauseRecording = 3,

    UnPauseRecording = 4
}
