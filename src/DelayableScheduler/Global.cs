using System.Collections.Generic;

namespace DelayableScheduler
{
	/// <summary>
	/// The global scheduler: runs the queues handed to it in turn, one task a frame, and counts every task processed
	/// by any queue.
	/// </summary>
	public class Global : ZalnoviaSingleton<Global>
	{
		public static int TotalTasksProcessed { get; internal set; }

		readonly List<TaskQueue> m_queues = new List<TaskQueue>();

		internal void Enqueue(TaskQueue queue)
		{
			m_queues.Add(queue);
		}

		void Update()
		{
			while (m_queues.Count > 0 && m_queues[0].IsComplete)
			{
				m_queues.RemoveAt(0);
			}
			if (m_queues.Count > 0)
			{
				m_queues[0].ProcessNext(null);
			}
		}
	}
}
