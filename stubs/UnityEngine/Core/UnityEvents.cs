// Stand-in for UnityEngine.Events: UnityEvent and its generic forms hold runtime listeners and invoke them in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase {
		internal readonly List<Delegate> m_Listeners = new List<Delegate>();

		internal void AddDelegate(Delegate call) { if (call != null) m_Listeners.Add(call); }

		// An Instantiate copy keeps the listeners the original had (as persistent calls are copied) but no longer shares the list.
		internal UnityEventBase CloneForInstantiate() {
			UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			copy.m_Listeners.AddRange(m_Listeners);
			return copy;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase {
		public void AddListener(UnityAction call) { AddDelegate(call); }

		public void Invoke() {
			foreach (Delegate call in m_Listeners.ToArray()) ((UnityAction)call)();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase {
		public void AddListener(UnityAction<T0> call) { AddDelegate(call); }

		public void Invoke(T0 arg0) {
			foreach (Delegate call in m_Listeners.ToArray()) ((UnityAction<T0>)call)(arg0);
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0, T1> : UnityEventBase {
		public void AddListener(UnityAction<T0, T1> call) { AddDelegate(call); }

		public void Invoke(T0 arg0, T1 arg1) {
			foreach (Delegate call in m_Listeners.ToArray()) ((UnityAction<T0, T1>)call)(arg0, arg1);
		}
	}
}
