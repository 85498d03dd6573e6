using System;
using System.Collections.Generic;

namespace DelayableScheduler.Extensions
{
	public static class TaskQueueExtensions
	{
		/// <summary>
		/// Appends each task in turn, all with the same label.
		/// </summary>
		public static TaskQueue AppendTasks(this TaskQueue queue, IEnumerable<Action> tasks, string label = null)
		{
			foreach (Action task in tasks)
			{
				queue.AppendTask(task, label);
			}
			return queue;
		}
	}
}
