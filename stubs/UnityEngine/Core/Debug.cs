// Stand-in for Unity's Debug: prints to the console and appends each line to EngineHost.logs ("[Warning] " / "[Error] " prefixes); drawing is a no-op.
using System;

namespace UnityEngine {
	public class Debug {
		static void Write(string prefix, object message) {
			string line = prefix + (message == null ? "Null" : message.ToString());
			lock (EngineHost.logs) EngineHost.logs.Add(line);
			Console.WriteLine(line);
		}

		public static void Log(object message) { Write("", message); }
		public static void Log(object message, Object context) { Write("", message); }
		public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
		public static void LogWarning(object message) { Write("[Warning] ", message); }
		public static void LogWarning(object message, Object context) { Write("[Warning] ", message); }
		public static void LogWarningFormat(string format, params object[] args) { Write("[Warning] ", string.Format(format, args)); }
		public static void LogError(object message) { Write("[Error] ", message); }
		public static void LogError(object message, Object context) { Write("[Error] ", message); }
		public static void LogErrorFormat(string format, params object[] args) { Write("[Error] ", string.Format(format, args)); }
		public static void LogException(Exception exception) { Write("[Error] ", exception); }
		public static void LogException(Exception exception, Object context) { Write("[Error] ", exception); }

		public static void Assert(bool condition) { if (!condition) Write("[Error] ", "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) Write("[Error] ", message); }

		public static void ClearDeveloperConsole() { }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
	}
}
