/*
 * Tests a queue that runs appended actions and observables strictly one after another. ExecuteNow
 * starts at once and stops on any observable task that has not completed, resuming when it does.
 * QueueExecution defers the start and runs queued queues in turn, each only after the previous one
 * has finished.
 */
using System.Collections.Generic;
using DelayableScheduler;
using DelayableScheduler.Extensions;
using UniRx;
using UnityEngine;
using Xunit;

public class TaskQueueTests : SceneTest
{
	[Fact]
	public void ExecuteNowRunsTasksInOrderAndWaitsForAnObservableTask()
	{
		List<string> done = new List<string>();
		int before = Global.TotalTasksProcessed;
		TaskQueue queue = new TaskQueue();
		queue.AppendTask(() => done.Add("a"));
		bool ready = false;
		queue.AppendTask(new WaitUntil(() => ready).ToObservable().DoOnCompleted(() => done.Add("ready")), "ready");
		queue.AppendTasks(new System.Action[] { () => done.Add("b"), () => done.Add("c") });

		// Runs "a" at once, then halts on the WaitUntil task, so "b" and "c" stay queued behind
		// it.
		queue.ExecuteNow();
		Assert.Equal(new[] { "a" }, done);
		Frames(3);
		Assert.Equal(new[] { "a" }, done);
		// One frame after the flag is set, WaitUntil completes, DoOnCompleted adds "ready", and
		// the remaining actions then run in the same frame.
		ready = true;
		Frames(1);
		Assert.Equal(new[] { "a", "ready", "b", "c" }, done);
		// Four tasks are counted: the three actions and the observable.
		Assert.Equal(before + 4, Global.TotalTasksProcessed);
	}

	[Fact]
	public void QueuedQueuesRunInTurnOneTaskAFrame()
	{
		List<string> done = new List<string>();
		TaskQueue first = new TaskQueue().AppendTask(() => done.Add("1a")).AppendTask(Observable.NextFrame()).AppendTask(() => done.Add("1b"));
		TaskQueue second = new TaskQueue().AppendTask(() => done.Add("2a"));
		first.QueueExecution();
		second.QueueExecution();
		// Nothing runs at the call itself; queued queues begin on a later frame.
		Assert.Empty(done);

		Frames(1);
		Assert.Equal(new[] { "1a" }, done);
		// The NextFrame task holds "1b" back a frame, and "2a" waits until the first queue has
		// finished.
		Assert.True(FramesUntil(() => done.Count == 3, 10));
		Assert.Equal(new[] { "1a", "1b", "2a" }, done);
	}
}
