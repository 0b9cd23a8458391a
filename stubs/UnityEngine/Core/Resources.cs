// Stand-in for Unity's Resources and the asset types it hands out: TextAssets read from <output>/Resources, everything else a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine {
	public class Texture : Object {
	}

	public class Texture2D : Texture {
		/// <summary>
		/// Width and height are ignored and the texture keeps no size or pixels; Unity allocates a
		/// texture of that size.
		/// </summary>
		public Texture2D(int width, int height) {
		}
	}

	public sealed class Sprite : Object {
		public Texture2D texture { get; internal set; }
	}

	public class TextAsset : Object {
		readonly byte[] m_Bytes;

		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

		public string text {
			get {
				string s = Encoding.UTF8.GetString(m_Bytes);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}

		public override string ToString() { return text; }
	}

	public sealed class Resources {
		static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
		static readonly string[] s_TextExtensions = { ".json", ".txt", ".bytes" };

		internal static void ClearCache() { s_Loaded.Clear(); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		// TextAsset (or untyped) loads read Resources/<path>.json|.txt|.bytes and give null when there is no file;
		// any other asset type gives a blank placeholder named after the file (a prefab asset for GameObjects and components).
		public static Object Load(string path, Type systemTypeInstance) {
			if (path == null) return null;
			Type type = systemTypeInstance ?? typeof(Object);
			string key = type.FullName + "|" + path;
			Object loaded;
			if (s_Loaded.TryGetValue(key, out loaded) && loaded != null) return loaded;
			loaded = CreateAsset(path, type);
			if (loaded != null) s_Loaded[key] = loaded;
			return loaded;
		}

		static Object CreateAsset(string path, Type type) {
			string assetName = Path.GetFileName(path);
			if (type.IsAssignableFrom(typeof(TextAsset))) {
				// Text files are read from disk, from a Resources folder next to the running
				// program, when they are loaded; Unity reads them from the built player's packed
				// asset data.
				string basePath = Path.Combine(AppContext.BaseDirectory, "Resources", path);
				foreach (string extension in s_TextExtensions) {
					if (File.Exists(basePath + extension)) {
						TextAsset textAsset = new TextAsset(File.ReadAllBytes(basePath + extension));
						textAsset.name = assetName;
						return textAsset;
					}
				}
				return null;
			}
			if (type == typeof(GameObject)) {
				return EngineHost.MakePrefab(new GameObject(assetName));
			}
			if (typeof(Component).IsAssignableFrom(type)) {
				if (type.IsAbstract) return null;
				GameObject prefab = EngineHost.MakePrefab(new GameObject(assetName));
				return typeof(Transform).IsAssignableFrom(type) ? prefab.transform : prefab.AddComponent(type);
			}
			if (type == typeof(Sprite)) {
				Sprite sprite = new Sprite();
				sprite.name = assetName;
				sprite.texture = new Texture2D(1, 1);
				sprite.texture.name = assetName;
				return sprite;
			}
			if (type == typeof(Texture2D) || type == typeof(Texture)) {
				Texture2D texture = new Texture2D(1, 1);
				texture.name = assetName;
				return texture;
			}
			if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
			try {
				Object asset = (Object)Activator.CreateInstance(type, true);
				asset.name = assetName;
				return asset;
			} catch (Exception) {
				return null;
			}
		}
	}
}
