// Stand-in for Unity's MonoBehaviour: coroutines scheduled by EngineHost; lifecycle messages are found by reflection.
using System.Collections;

namespace UnityEngine {
	public class MonoBehaviour : Behaviour {
		public Coroutine StartCoroutine(IEnumerator routine) {
			if (routine == null) {
				Debug.LogError("StartCoroutine: routine is null");
				return null;
			}
			if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine(this, routine);
			EngineHost.coroutines.Add(coroutine);
			EngineHost.Advance(coroutine);
			return coroutine;
		}

		public void StopCoroutine(Coroutine routine) {
			if (routine != null && routine.m_Owner == this) routine.m_Done = true;
		}
	}
}
