using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace DelayableScheduler
{
	/// <summary>
	/// Tasks that run one after another, in the order they were appended. A task is an action, or an observable
	/// that holds the queue until it completes. ExecuteNow runs the tasks at once; QueueExecution hands the queue to
	/// the global scheduler, which runs it after the queues handed before it, one task a frame.
	/// </summary>
	public class TaskQueue
	{
		struct Task
		{
			public Action m_action;
			public IObservable<Unit> m_observable;
			public string m_label;
		}

		readonly List<Task> m_tasks = new List<Task>();
		int m_next;
		bool m_waiting;

		public TaskQueue AppendTask(Action task, string label = null)
		{
			m_tasks.Add(new Task { m_action = task, m_label = label });
			return this;
		}

		public TaskQueue AppendTask(IObservable<Unit> task, string label = null)
		{
			m_tasks.Add(new Task { m_observable = task, m_label = label });
			return this;
		}

		/// <summary>
		/// True once every task has run and the last observable task has completed.
		/// </summary>
		internal bool IsComplete
		{
			get { return m_next >= m_tasks.Count && !m_waiting; }
		}

		/// <summary>
		/// Runs the tasks now, in order; an observable task holds the rest until it completes.
		/// </summary>
		public void ExecuteNow()
		{
			while (!m_waiting && m_next < m_tasks.Count)
			{
				ProcessNext(ExecuteNow);
			}
		}

		/// <summary>
		/// Hands the queue to the global scheduler.
		/// </summary>
		public void QueueExecution()
		{
			Global.Get.Enqueue(this);
		}

		/// <summary>
		/// Runs the next task, if the queue is not held by an observable task; once an observable task completes,
		/// onResumed is called.
		/// </summary>
		internal void ProcessNext(Action onResumed)
		{
			if (m_waiting || m_next >= m_tasks.Count)
			{
				return;
			}
			Task task = m_tasks[m_next++];
			Global.TotalTasksProcessed++;
			if (task.m_action != null)
			{
				task.m_action();
				return;
			}
			m_waiting = true;
			task.m_observable.Subscribe(
				value => { },
				error =>
				{
					Debug.LogError("TaskQueue: task '" + task.m_label + "' failed: " + error);
					Resume(onResumed);
				},
				() => Resume(onResumed));
		}

		void Resume(Action onResumed)
		{
			m_waiting = false;
			if (onResumed != null)
			{
				onResumed();
			}
		}
	}
}
