// Stand-in for Unity's engine: coroutine handles and the instructions a coroutine yields (YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	// A running coroutine: a stack of IEnumerators (a yielded IEnumerator runs nested) and what it waits for.
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		private object m_Wait;
		private int m_WaitFrame;
		private float m_WaitUntil;
		internal bool m_Done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_Owner = owner;
			m_Stack.Push(routine);
		}

		// Can it go on now? (endOfFrame: the pass after the frame's OnGUI)
		internal bool IsReady(bool endOfFrame)
		{
			if (m_Done)
			{
				return false;
			}
			if (m_Wait is WaitForEndOfFrame)
			{
				return endOfFrame;
			}
			if (endOfFrame)
			{
				return false;
			}
			if (Time.frameCount <= m_WaitFrame)
			{
				return false;
			}
			if (m_Wait is WaitForSeconds)
			{
				return Time.time >= m_WaitUntil;
			}
			if (m_Wait is Coroutine)
			{
				return ((Coroutine)m_Wait).m_Done;
			}
			if (m_Wait is WWW)
			{
				return ((WWW)m_Wait).isDone;
			}
			return true;
		}

		// Runs the coroutine up to its next yield.
		internal void Step()
		{
			while (m_Stack.Count > 0 && !m_Done)
			{
				IEnumerator top = m_Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if (m_Done)
				{
					return;
				}
				if (!moved)
				{
					m_Stack.Pop();
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator)
				{
					m_Stack.Push((IEnumerator)current);
					continue;
				}
				m_Wait = current;
				m_WaitFrame = Time.frameCount;
				if (current is WaitForSeconds)
				{
					m_WaitUntil = Time.time + ((WaitForSeconds)current).m_Seconds;
				}
				return;
			}
			Stop();
		}

		internal void Stop()
		{
			m_Done = true;
			m_Stack.Clear();
			m_Wait = null;
		}
	}
}
