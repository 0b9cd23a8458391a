// Stand-in for Unity's MonoBehaviour: coroutines and Invoke scheduled by EngineHost; lifecycle messages are found by reflection.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine {
	public class MonoBehaviour : Behaviour {
		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine) {
			if (routine == null) {
				Debug.LogError("StartCoroutine: routine is null");
				return null;
			}
			return StartCoroutineInternal(routine, null);
		}

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value) {
			MethodInfo method = Messages.FindForCall(GetType(), methodName, value, value != null);
			if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType)) {
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object[] args = method.GetParameters().Length == 1 ? new object[] { value } : new object[0];
			IEnumerator routine = (IEnumerator)method.Invoke(this, args);
			return StartCoroutineInternal(routine, methodName);
		}

		Coroutine StartCoroutineInternal(IEnumerator routine, string methodName) {
			if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine(this, routine, methodName);
			EngineHost.coroutines.Add(coroutine);
			EngineHost.Advance(coroutine);
			return coroutine;
		}

		public void StopCoroutine(IEnumerator routine) {
			foreach (Coroutine c in EngineHost.coroutines) {
				if (c.m_Owner == this && c.m_Routine == routine) c.m_Done = true;
			}
		}

		public void StopCoroutine(Coroutine routine) {
			if (routine != null && routine.m_Owner == this) routine.m_Done = true;
		}

		public void StopCoroutine(string methodName) {
			foreach (Coroutine c in EngineHost.coroutines) {
				if (c.m_Owner == this && c.m_MethodName == methodName) c.m_Done = true;
			}
		}

		public void StopAllCoroutines() {
			foreach (Coroutine c in EngineHost.coroutines) {
				if (c.m_Owner == this) c.m_Done = true;
			}
		}

		public void Invoke(string methodName, float time) {
			EngineHost.invokes.Add(new EngineHost.InvokeEntry(this, methodName, Time.s_Time + time, -1f));
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate) {
			if (repeatRate <= 0.00001f) {
				Debug.LogError("Invoke repeat rate has to be larger than 0.00001F)");
				return;
			}
			EngineHost.invokes.Add(new EngineHost.InvokeEntry(this, methodName, Time.s_Time + time, repeatRate));
		}

		public void CancelInvoke() {
			foreach (EngineHost.InvokeEntry entry in EngineHost.invokes) {
				if (entry.owner == this) entry.cancelled = true;
			}
		}

		public void CancelInvoke(string methodName) {
			foreach (EngineHost.InvokeEntry entry in EngineHost.invokes) {
				if (entry.owner == this && entry.methodName == methodName) entry.cancelled = true;
			}
		}

		public bool IsInvoking() {
			foreach (EngineHost.InvokeEntry entry in EngineHost.invokes) {
				if (entry.owner == this && !entry.cancelled) return true;
			}
			return false;
		}

		public bool IsInvoking(string methodName) {
			foreach (EngineHost.InvokeEntry entry in EngineHost.invokes) {
				if (entry.owner == this && !entry.cancelled && entry.methodName == methodName) return true;
			}
			return false;
		}
	}
}
