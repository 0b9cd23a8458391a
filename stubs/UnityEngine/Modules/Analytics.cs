// Stand-in for Unity Analytics: each event is written to the log as "[Analytics] <event> <args>" and nothing is sent.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine.Analytics {
	public enum AnalyticsResult {
		Ok = 0
	}

	public static class Analytics {
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData = null) {
			return AnalyticsLog.Write(customEventName, null, eventData);
		}
	}

	static class AnalyticsLog {
		// Named arguments first (name, value, name, value...), then the event data, as key=value pairs.
		internal static AnalyticsResult Write(string eventName, object[] args, IDictionary<string, object> eventData) {
			List<string> parts = new List<string>();
			if (args != null) {
				for (int i = 0; i + 1 < args.Length; i += 2) {
					if (args[i + 1] != null) parts.Add(args[i] + "=" + Format(args[i + 1]));
				}
			}
			if (eventData != null) {
				foreach (KeyValuePair<string, object> entry in eventData) {
					parts.Add(entry.Key + "=" + Format(entry.Value));
				}
			}
			StringBuilder line = new StringBuilder("[Analytics] ").Append(eventName);
			if (parts.Count > 0) {
				line.Append(' ').Append(string.Join(", ", parts));
			}
			Debug.Log(line.ToString());
			// Every call gets Ok here, whereas Unity's Analytics can answer with other
			// AnalyticsResult values, such as NotInitialized or AnalyticsDisabled, when an event
			// is not sent.
			return AnalyticsResult.Ok;
		}

		static string Format(object value) {
			if (value == null) return "null";
			if (value is float) return ((float)value).ToString(CultureInfo.InvariantCulture);
			if (value is double) return ((double)value).ToString(CultureInfo.InvariantCulture);
			if (value is bool) return (bool)value ? "true" : "false";
			return value.ToString();
		}
	}
}

namespace UnityEngine.Analytics.Experimental {
	public static class AnalyticsEvent {
		public static AnalyticsResult TutorialStart(string tutorialId = null, IDictionary<string, object> eventData = null) {
			return AnalyticsLog.Write("tutorial_start", new object[] { "tutorial_id", tutorialId }, eventData);
		}

		public static AnalyticsResult TutorialStep(int stepIndex, string tutorialId = null, IDictionary<string, object> eventData = null) {
			return AnalyticsLog.Write("tutorial_step", new object[] { "step_index", stepIndex, "tutorial_id", tutorialId }, eventData);
		}

		public static AnalyticsResult TutorialComplete(string tutorialId = null, IDictionary<string, object> eventData = null) {
			return AnalyticsLog.Write("tutorial_complete", new object[] { "tutorial_id", tutorialId }, eventData);
		}

		public static AnalyticsResult LevelComplete(string levelName, IDictionary<string, object> eventData = null) {
			return AnalyticsLog.Write("level_complete", new object[] { "level_name", levelName }, eventData);
		}

		public static AnalyticsResult LevelFail(string levelName, IDictionary<string, object> eventData = null) {
			return AnalyticsLog.Write("level_fail", new object[] { "level_name", levelName }, eventData);
		}

		public static AnalyticsResult AchievementUnlocked(string achievementId, IDictionary<string, object> eventData = null) {
			return AnalyticsLog.Write("achievement_unlocked", new object[] { "achievement_id", achievementId }, eventData);
		}
	}
}
