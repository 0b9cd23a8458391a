// Stand-in for Unity's Random: a System.Random behind Unity's static API.
using System;

namespace UnityEngine {
	public static class Random {
		private static readonly System.Random rng = new System.Random();

		// 0..1, both ends included.
		public static float value { get { return (float)(rng.Next(0, int.MaxValue) / (double)(int.MaxValue - 1)); } }

		// Both ends included.
		public static float Range(float min, float max) { return min + (max - min) * value; }

		// min included, max excluded; min when they are equal; (max, min] when max < min.
		public static int Range(int min, int max) {
			if (min == max) return min;
			if (min < max) return (int)(min + (long)(rng.NextDouble() * ((long)max - min)));
			return (int)(min - (long)(rng.NextDouble() * ((long)min - max)));
		}

		public static Vector2 insideUnitCircle {
			get {
				while (true) {
					Vector2 v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}
	}
}
