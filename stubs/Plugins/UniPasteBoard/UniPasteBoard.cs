// Stand-in for UniPasteBoard: the clipboard is a string held in memory.
namespace UniPasteBoardNamespace {
	public static class UniPasteBoard {
		static string clipboard = "";

		public static void SetClipBoardString(string text) {
			clipboard = text ?? "";
			UnityEngine.Debug.Log("[Clipboard] " + clipboard);
		}

		public static string GetClipBoardString() {
			return clipboard;
		}
	}
}
