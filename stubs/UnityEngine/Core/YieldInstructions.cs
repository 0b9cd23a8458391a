// Stand-in for Unity's coroutine yield instructions; EngineHost resumes coroutines on them (game time, frames, end of frame, fixed step).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class YieldInstruction {
	}

	public sealed class Coroutine : YieldInstruction {
		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Routine;
		internal readonly string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		internal EngineHost.Wait m_Wait;
		internal object m_WaitObject;
		internal double m_WaitUntil;
		internal int m_WaitFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
			m_Owner = owner;
			m_Routine = routine;
			m_MethodName = methodName;
			m_Stack.Push(routine);
		}
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction {
	}

	public sealed class WaitForFixedUpdate : YieldInstruction {
	}

	public abstract class CustomYieldInstruction : IEnumerator {
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction {
		double m_WaitUntil = -1;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }

		public override bool keepWaiting {
			get {
				if (m_WaitUntil < 0) m_WaitUntil = Time.s_UnscaledTime + waitTime;
				bool waiting = Time.s_UnscaledTime < m_WaitUntil - 1e-6;
				if (!waiting) m_WaitUntil = -1;
				return waiting;
			}
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction {
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return !m_Predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction {
		readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return m_Predicate(); } }
	}

	// isDone/progress are set by the stand-in that drives the operation (for example the UnityWebRequest stand-in).
	public class AsyncOperation : YieldInstruction {
		volatile bool m_IsDone;
		public bool isDone { get { return m_IsDone; } protected internal set { m_IsDone = value; if (value) progress = 1f; } }
		public float progress { get; protected internal set; }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
	}
}
