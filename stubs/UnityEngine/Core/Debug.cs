// Stand-in for Unity's Debug: prints to the console and appends each line to EngineHost.logs ("[Warning] " / "[Error] " prefixes).
using System;

namespace UnityEngine {
	public class Debug {
		static void Write(string prefix, object message) {
			string line = prefix + (message == null ? "Null" : message.ToString());
			lock (EngineHost.logs) EngineHost.logs.Add(line);
			Console.WriteLine(line);
		}

		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("[Warning] ", message); }
		public static void LogError(object message) { Write("[Error] ", message); }
		public static void LogException(Exception exception) { Write("[Error] ", exception); }

		public static void ClearDeveloperConsole() { }
	}
}
