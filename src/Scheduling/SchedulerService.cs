/*
 * Keeps one shared list of pending recording actions for the whole program. ScheduleRecording adds
 * a start entry and, if an end time is given, a stop entry under the same Guid. A caller then
 * polls CheckSchedules, which takes the earliest entry off the list once its time has passed.
 * Entries can also be removed by operation id or by action kind.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

// ReSharper disable CheckNamespace

namespace belreren.Scheduling;

public static class SchedulerService
{
    #region Static Fields

    private static readonly List<ScheduleEntry> Schedules = new();

    #endregion

    #region Public Methods and Operators

    public static void ClearSchedules()
    {
        Schedules.Clear();
    }

    public static void ScheduleRecording(DateTime startRecording, DateTime? endRecording)
    {
        var opId = Guid.NewGuid();
        // Example: a start at 20:00 and an end at 21:00 give two entries that share opId, so
        // RemoveOperation(opId) later returns 2.
        Schedules.Add(new ScheduleEntry
        {
            OperationId = opId,
            Action = ScheduledAction.StartRecording,
            ActionTime = startRecording,
            StartAt = startRecording.ToString(CultureInfo.InvariantCulture)
        });
        if (endRecording != null)
        {
            Schedules.Add(new ScheduleEntry
            {
                OperationId = opId,
                Action = ScheduledAction.StopRecording,
                ActionTime = endRecording.Value,
                StopAt = endRecording.Value.ToString(CultureInfo.InvariantCulture)
            });
        }
    }

    public static int RemoveOperation(Guid operationId)
    {
        return Schedules.RemoveAll(s => s.OperationId == operationId);
    }

    public static int RemoveAction(ScheduledAction scheduledAction)
    {
        return Schedules.RemoveAll(s => s.Action == scheduledAction);
    }

    /// <summary>
    /// Returns null rather than an empty list. The result is a sorted copy, so callers never
    /// reorder the live list.
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public static List<ScheduleEntry>? GetAllSchedules()
    {
        if (Schedules.Count <= 0)
            return null;
        var sorted = new List<ScheduleEntry>(Schedules.Count);
        sorted.AddRange(Schedules);
        sorted.Sort((x, y) => x.ActionTime.CompareTo(y.ActionTime));
        return sorted;
    }

    /// <summary>
    /// The number of start entries still waiting.
    /// </summary>
    public static int GetStartCount()
    {
        return Schedules.Count(s => s.Action == ScheduledAction.StartRecording);
    }

    public static bool HasScheduledTasks()
    {
        return Schedules.Count > 0;
    }

    public static ScheduledAction CheckSchedules()
    {
        var se = GetNextEntry();
        // Only one due entry is used up per call. With entries at 20:00 and 21:00, a call at 20:30
        // returns StartRecording and leaves the stop entry in place.
        if (se is not { ActionTime: var value } || value > DateTime.Now)
            return ScheduledAction.None;
        Schedules.Remove(se);
        return se.Action;
    }

    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public static ScheduleEntry? GetNextEntry()
    {
        var c = Schedules.Count;
        if (c <= 0)
            return null;
        if (c > 1)
        {
            // Sorts the live list in place; List.Sort is not stable, so entries with equal times
            // may change order.
            Schedules.Sort((x, y) => x.ActionTime.CompareTo(y.ActionTime));
        }
        return Schedules[0];
    }

    #endregion
}
