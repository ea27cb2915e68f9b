/*
 * Tests the static SchedulerService queue. A recording with an end adds a start and a stop that
 * share one OperationId, CheckSchedules hands out due entries one per call with the earliest
 * first, and entries can be removed by operation or by action. The constructor clears the shared
 * queue, and xUnit builds a new instance for each test.
 */
using System;
using belreren.Scheduling;
using Xunit;

namespace belreren.Tests;

public class SchedulerServiceTests
{
    public SchedulerServiceTests()
    {
        SchedulerService.ClearSchedules();
    }

    [Fact]
    public void StartAndEndShareOneOperation()
    {
        var now = DateTime.Now;
        SchedulerService.ScheduleRecording(now.AddHours(1), now.AddHours(2));
        SchedulerService.ScheduleRecording(now.AddHours(3), null);
        // Index 0 is expected to be the first recording's start, so removing its operation drops
        // both of its entries.
        var first = SchedulerService.GetAllSchedules()[0];

        Assert.Equal(2, SchedulerService.RemoveOperation(first.OperationId));
        var left = Assert.Single(SchedulerService.GetAllSchedules());
        Assert.Equal(ScheduledAction.StartRecording, left.Action);
        Assert.Equal(now.AddHours(3), left.ActionTime);
    }

    [Fact]
    public void CheckSchedulesTakesTheEarliestDueEntryOncePerCall()
    {
        var now = DateTime.Now;
        // The due entries are the start at -10 min, the stop at -5 min and the start at -1 min.
        // The calls take them in that order and then return None, leaving only the +1 h start.
        SchedulerService.ScheduleRecording(now.AddMinutes(-1), null);
        SchedulerService.ScheduleRecording(now.AddMinutes(-10), now.AddMinutes(-5));
        SchedulerService.ScheduleRecording(now.AddHours(1), null);

        Assert.Equal(ScheduledAction.StartRecording, SchedulerService.CheckSchedules());
        Assert.Equal(ScheduledAction.StopRecording, SchedulerService.CheckSchedules());
        Assert.Equal(ScheduledAction.StartRecording, SchedulerService.CheckSchedules());
        Assert.Equal(ScheduledAction.None, SchedulerService.CheckSchedules());
        Assert.Equal(now.AddHours(1), Assert.Single(SchedulerService.GetAllSchedules()).ActionTime);
    }

    [Fact]
    public void RemoveActionRemovesEveryEntryOfThatAction()
    {
        var now = DateTime.Now;
        SchedulerService.ScheduleRecording(now.AddHours(1), now.AddHours(2));
        SchedulerService.ScheduleRecording(now.AddHours(3), now.AddHours(4));

        Assert.Equal(2, SchedulerService.RemoveAction(ScheduledAction.StopRecording));
        Assert.All(SchedulerService.GetAllSchedules(), s => Assert.Equal(ScheduledAction.StartRecording, s.Action));
    }

    [Fact]
    public void GetStartCountCountsTheStartsStillWaiting()
    {
        var now = DateTime.Now;
        SchedulerService.ScheduleRecording(now.AddMinutes(-1), now.AddHours(1));
        SchedulerService.ScheduleRecording(now.AddHours(2), null);
        Assert.Equal(2, SchedulerService.GetStartCount());

        // The start at -1 min is due and taken, while the one at +2 h is still counted. The stop
        // is not counted.
        SchedulerService.CheckSchedules();

        Assert.Equal(1, SchedulerService.GetStartCount());
    }
}
