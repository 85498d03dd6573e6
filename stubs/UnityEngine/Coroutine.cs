// Stand-in for Unity's coroutines (Unity engine): Coroutine, the yield instructions and AsyncOperation, stepped by the engine stand-in's frames.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		enum Wait { None, NextFrame, Seconds, EndOfFrame, Coroutine, Operation }

		readonly MonoBehaviour m_owner;
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal readonly IEnumerator m_root;
		internal string m_methodName;
		Wait m_wait;
		int m_waitFrame;
		float m_resumeAt;
		Coroutine m_waitFor;
		AsyncOperation m_operation;
		internal bool m_finished;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			m_owner = owner;
			m_root = routine;
			m_methodName = methodName;
			m_stack.Push(routine);
			Engine.s_coroutines.Add(this);
		}

		internal void Stop()
		{
			Finish();
		}

		void Finish()
		{
			if (m_finished)
			{
				return;
			}
			m_finished = true;
			m_stack.Clear();
			m_owner.m_coroutines.Remove(this);
			Engine.s_coroutines.Remove(this);
		}

		/// <summary>Whether the thing it waits for has come, in the frame phase given.</summary>
		internal bool IsReady(bool endOfFrame)
		{
			if (m_finished)
			{
				return false;
			}
			switch (m_wait)
			{
				case Wait.EndOfFrame:
					return endOfFrame;
				case Wait.NextFrame:
					return !endOfFrame && Time.frameCount > m_waitFrame;
				case Wait.Seconds:
					return !endOfFrame && Time.frameCount > m_waitFrame && Time.time >= m_resumeAt;
				case Wait.Coroutine:
					return !endOfFrame && m_waitFor.m_finished;
				case Wait.Operation:
					return !endOfFrame && m_operation.isDone;
			}
			return false;
		}

		/// <summary>Runs the routine until it yields something to wait for, or ends.</summary>
		internal void Advance()
		{
			while (!m_finished)
			{
				if (m_stack.Count == 0)
				{
					Finish();
					return;
				}
				IEnumerator top = m_stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish();
					return;
				}
				if (m_finished)
				{
					return;
				}
				if (!more)
				{
					m_stack.Pop();
					continue;
				}
				object yielded = top.Current;
				m_waitFrame = Time.frameCount;
				switch (yielded)
				{
					case null:
						m_wait = Wait.NextFrame;
						return;
					case WaitForSeconds seconds:
						m_wait = Wait.Seconds;
						m_resumeAt = Time.time + seconds.m_Seconds;
						return;
					case WaitForEndOfFrame _:
						m_wait = Wait.EndOfFrame;
						return;
					case Coroutine other:
						if (other.m_finished)
						{
							continue;
						}
						m_wait = Wait.Coroutine;
						m_waitFor = other;
						return;
					case AsyncOperation operation:
						if (operation.isDone)
						{
							continue;
						}
						m_wait = Wait.Operation;
						m_operation = operation;
						return;
					case IEnumerator nested:
						m_stack.Push(nested);
						continue;
					default:
						m_wait = Wait.NextFrame;
						return;
				}
			}
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float m_waitUntil;

		public WaitForSecondsRealtime(float time)
		{
			m_waitUntil = Time.realtimeSinceStartup + time;
		}

		public override bool keepWaiting
		{
			get { return Time.realtimeSinceStartup < m_waitUntil; }
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_predicate;

		public WaitUntil(Func<bool> predicate)
		{
			m_predicate = predicate;
		}

		public override bool keepWaiting
		{
			get { return !m_predicate(); }
		}
	}

	/// <summary>
	/// Unity's enum also has Low = 0, which this stub lacks; BelowNormal, Normal (2) and High
	/// match.
	/// </summary>
	public enum ThreadPriority
	{
		BelowNormal = 1,
		Normal,
		High = 4
	}

	/// <summary>An operation that the engine finishes on the next frame.</summary>
	public class AsyncOperation : YieldInstruction
	{
		readonly int m_doneFrame;
		bool m_done;

		internal AsyncOperation()
		{
			m_doneFrame = Time.frameCount + 1;
			Engine.s_operations.Add(this);
		}

		public bool isDone
		{
			get { return m_done; }
		}

		/// <summary>
		/// Unity reports progress rising by degrees and has allowSceneActivation and a completed
		/// event, none of which this stub has. Here progress is 0 before the due frame, 0.9 from
		/// that frame until Update marks the operation done, and 1 after.
		/// </summary>
		public float progress
		{
			get { return m_done ? 1f : (Time.frameCount >= m_doneFrame ? 0.9f : 0f); }
		}

		/// <summary>Called by the engine each frame: once due, does the operation's own work; answers whether it is done.</summary>
		internal bool Update()
		{
			if (m_done || Time.frameCount < m_doneFrame)
			{
				return m_done;
			}
			m_done = true;
			Complete();
			return true;
		}

		/// <summary>The operation's own work, done when it completes.</summary>
		protected virtual void Complete()
		{
		}
	}
}
