// Stand-in for Unity's particle systems (and the legacy ParticleEmitter): play state, emission rate and emitted counts are held; nothing is simulated.
namespace UnityEngine {
	public class ParticleSystem : Component {
		MinMaxCurve m_RateOverTime = new MinMaxCurve(10f);

		public bool isPlaying { get; private set; }

		// Particles emitted by Emit (nothing dies off here).
		public int particleCount { get; private set; }

		public EmissionModule emission { get { return new EmissionModule(this); } }

		public void Play(bool withChildren = true) {
			ForEach(withChildren, ps => { ps.isPlaying = true; });
		}

		public void Stop(bool withChildren = true) {
			ForEach(withChildren, ps => { ps.isPlaying = false; });
		}

		public void Emit(int count) {
			particleCount += count;
		}

		public void Emit(EmitParams emitParams, int count) {
			particleCount += count;
		}

		void ForEach(bool withChildren, System.Action<ParticleSystem> action) {
			action(this);
			if (!withChildren) {
				return;
			}
			foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) {
				if (ps != this) action(ps);
			}
		}

		public struct MinMaxCurve {
			public float constant;

			public MinMaxCurve(float constant) { this.constant = constant; }

			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		// A view on its system, as in Unity: setting through a copy changes the system.
		public struct EmissionModule {
			readonly ParticleSystem m_System;

			internal EmissionModule(ParticleSystem system) { m_System = system; }

			public MinMaxCurve rateOverTime { get { return m_System.m_RateOverTime; } set { m_System.m_RateOverTime = value; } }
		}

		public struct EmitParams {
			public Vector3 position { get; set; }
		}
	}

	public class ParticleEmitter : Component {
		public bool emit = true;
	}
}
