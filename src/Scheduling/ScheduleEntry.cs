/*
 * One timed recording action: what to do, when to do it, and the id that ties a start to its stop.
 */
using System;
using System.Diagnostics.CodeAnalysis;
// ReSharper disable SpecifyStringComparison

// ReSharper disable CheckNamespace

namespace belreren.Scheduling;

public class ScheduleEntry
{
    #region Public Properties

    public Guid OperationId { get; set; }

    public ScheduledAction Action { get; set; }

    public DateTime ActionTime { get; set; }

    /// <summary>
    /// SchedulerService sets this only on start entries and StopAt only on stop entries, both as
    /// invariant-culture text of the time.
    /// </summary>
    public string? StartAt { get; set; }

    public string? StopAt { get; set; }

    #endregion

    #region Methods
    [SuppressMessage("ReSharper", "HeapView.BoxingAllocation")]
    public override string ToString()
    {
        switch (Action)
        {
            case ScheduledAction.StartRecording:
                return "Start Recording => " + StartAt;
            case ScheduledAction.StopRecording:
                return "Stop Recording => " + StopAt;
            default:
                return "None";
        }
    }
    #endregion
}
