// Stand-in for Unity's Application, RuntimePlatform, SystemInfo, Screen and SleepTimeout: values come from EngineHost or fixed defaults.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine {
	public enum RuntimePlatform {
		WindowsPlayer = 2,
		LinuxPlayer = 13
	}

	public class Application {
		public static string persistentDataPath {
			get {
				string path = EngineHost.persistentDataPath;
				try {
					Directory.CreateDirectory(path);
				} catch (Exception) {
				}
				return path;
			}
		}

		public static RuntimePlatform platform { get { return EngineHost.platform; } }

		// Sends OnApplicationQuit to the live scripts, as the player does on quitting, and logs the call.
		public static void Quit() {
			Debug.Log("Application.Quit()");
			foreach (Component component in EngineHost.components.ToArray()) {
				if (component is MonoBehaviour && !component.m_Destroyed && component.m_GameObject.IsLive) Messages.CallLifecycle(component, "OnApplicationQuit");
			}
		}
	}

	public sealed class SystemInfo {
		// A stable id for this machine and user, in the 40-hex-digit form Unity gives on desktop.
		public static string deviceUniqueIdentifier {
			get {
				using (SHA1 sha = SHA1.Create()) {
					byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
					StringBuilder builder = new StringBuilder();
					foreach (byte b in hash) builder.Append(b.ToString("x2"));
					return builder.ToString();
				}
			}
		}
	}

	public sealed class SleepTimeout {
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public sealed class Screen {
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}
}
