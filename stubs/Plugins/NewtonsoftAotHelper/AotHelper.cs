// Stand-in for Json.NET for Unity's AotHelper: the calls only keep generic code for AOT builds, so they do nothing here.
namespace Newtonsoft.Json.Utilities {
	public static class AotHelper {
		public static void EnsureList<T>() {
		}

		public static void EnsureDictionary<TKey, TValue>() {
		}
	}
}
