// Stand-in for Unity's coroutine yield instructions; EngineHost resumes coroutines on them (game time, frames, end of frame, fixed step).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class YieldInstruction {
	}

	public sealed class Coroutine : YieldInstruction {
		internal readonly MonoBehaviour m_Owner;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		internal EngineHost.Wait m_Wait;
		internal object m_WaitObject;
		internal double m_WaitUntil;
		internal int m_WaitFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
			m_Owner = owner;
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

	// isDone is set by the stand-in that drives the operation (for example the UnityWebRequest stand-in).
	public class AsyncOperation : YieldInstruction {
		volatile bool m_IsDone;
		public bool isDone { get { return m_IsDone; } protected internal set { m_IsDone = value; } }
	}
}
