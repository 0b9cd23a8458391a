// Stand-in for Unity's Application, RuntimePlatform, SystemInfo, Screen and SleepTimeout: values come from EngineHost or fixed defaults.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine {
	public enum RuntimePlatform {
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17,
		PS4 = 25,
		XboxOne = 27,
		tvOS = 31,
		Switch = 32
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
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		public static string version { get { return "1.0"; } }
		public static int targetFrameRate { get; set; } = -1;

		// Sends OnApplicationQuit to the live scripts, as the player does on quitting, and logs the call.
		public static void Quit() {
			Debug.Log("Application.Quit()");
			foreach (Component component in EngineHost.components.ToArray()) {
				if (component is MonoBehaviour && !component.m_Destroyed && component.m_GameObject.IsLive) Messages.CallLifecycle(component, "OnApplicationQuit");
			}
		}

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL(" + url + ")"); }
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
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;

		public static void SetResolution(int width, int height, bool fullscreen) {
			Screen.width = width;
			Screen.height = height;
		}
	}
}
