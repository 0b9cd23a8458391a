// Stand-in for Unity's animation module (legacy Animation and Animator): clips are holders and the playing state is recorded; nothing is animated.
using System.Collections.Generic;

namespace UnityEngine {
	public class AnimationEvent {
		public string functionName = string.Empty;
		public string stringParameter = string.Empty;
		public float time;
	}

	public class AnimationClip : Object {
		readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

		// Set by the host; 1 s unless told otherwise.
		public float length = 1f;

		public void AddEvent(AnimationEvent evt) { m_Events.Add(evt); }
	}

	[System.Serializable]
	public class AnimationState {
		public string name;
		public AnimationClip clip;
		public float speed = 1f;
		public float time;

		public float length { get { return clip != null ? clip.length : 0f; } }
	}

	// A state named but never added gets a fresh 1 s clip, so scripts that index by name find one.
	public class Animation : Behaviour {
		readonly List<AnimationState> m_States = new List<AnimationState>();

		// The stand-in's own: the name of the state last played or cross-faded to.
		public string currentStateName { get; private set; }

		public AnimationState this[string name] { get { return GetState(name); } }

		public bool Play(string animation) {
			GetState(animation);
			currentStateName = animation;
			return true;
		}

		public void CrossFade(string animation, float fadeLength = 0.3f) {
			Play(animation);
		}

		AnimationState GetState(string name) {
			AnimationState found = m_States.Find(s => s.name == name);
			if (found == null) {
				found = new AnimationState();
				found.name = name;
				found.clip = new AnimationClip();
				found.clip.name = name;
				m_States.Add(found);
			}
			return found;
		}
	}

	public class Animator : Behaviour {
		// The stand-in's own: the state last asked for by Play or CrossFade.
		public string currentStateName { get; private set; }

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) {
			currentStateName = stateName;
		}

		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) {
			Play(stateName, layer, normalizedTimeOffset);
		}
	}
}
