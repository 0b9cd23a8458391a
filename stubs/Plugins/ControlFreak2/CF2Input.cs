// Stand-in for Control Freak 2's CF2Input: sticks and buttons are set by the host or a test (SetAxis, SetButton) and read by the game.
using System.Collections.Generic;
using UnityEngine;

namespace ControlFreak2 {
	public static class CF2Input {
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly HashSet<string> held = new HashSet<string>();
		// Buttons pressed since they were last read; the first frame that reads one sees it "down".
		static readonly HashSet<string> pressedUnread = new HashSet<string>();
		static readonly Dictionary<string, int> downFrame = new Dictionary<string, int>();

		static CF2Input() {
			EngineHost.ResetHooks += () => {
				axes.Clear();
				held.Clear();
				pressedUnread.Clear();
				downFrame.Clear();
			};
		}

		// Stand-in's own: presses (true) or releases (false) a button until changed or reset.
		public static void SetButton(string name, bool pressed) {
			if (pressed) {
				if (held.Add(name)) {
					pressedUnread.Add(name);
				}
			} else {
				held.Remove(name);
				pressedUnread.Remove(name);
				downFrame.Remove(name);
			}
		}

		// Stand-in's own: holds a stick axis at a value until changed or reset.
		public static void SetAxis(string name, float value) {
			axes[name] = value;
		}

		public static float GetAxis(string name) {
			float value;
			return axes.TryGetValue(name, out value) ? value : 0f;
		}

		public static bool GetButton(string name) {
			return held.Contains(name);
		}

		public static bool GetButtonDown(string name) {
			if (pressedUnread.Remove(name)) {
				downFrame[name] = Time.frameCount;
			}
			int frame;
			return held.Contains(name) && downFrame.TryGetValue(name, out frame) && frame == Time.frameCount;
		}
	}
}
