// Stand-in for Unity UI (uGUI): graphics, texts, images, buttons and input fields hold their values; nothing is laid out or drawn.
namespace UnityEngine {
	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour {
		public static void ForceUpdateCanvases() { }
	}
}

namespace UnityEngine.UI {
	[RequireComponent(typeof(RectTransform))]
	public class Graphic : MonoBehaviour {
		public Color color = Color.white;

		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public class MaskableGraphic : Graphic {
	}

	public class Text : MaskableGraphic {
		public string text = string.Empty;
	}

	public class Image : MaskableGraphic {
		Sprite m_OverrideSprite;

		public Sprite sprite;

		// Reads back the override when there is one, else the sprite, as Unity does.
		public Sprite overrideSprite {
			get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; }
			set { m_OverrideSprite = value; }
		}
	}

	public struct ColorBlock {
		public Color normalColor;
		public Color highlightedColor;
		public Color pressedColor;

		public static ColorBlock defaultColorBlock {
			get {
				ColorBlock block = new ColorBlock();
				block.normalColor = new Color(1f, 1f, 1f, 1f);
				block.highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f);
				block.pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f);
				return block;
			}
		}
	}

	public class Selectable : MonoBehaviour {
		public bool interactable = true;
		public ColorBlock colors = ColorBlock.defaultColorBlock;
	}

	public class Button : Selectable {
	}

	public class InputField : Selectable {
		public string text = string.Empty;
	}

	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : MonoBehaviour {
	}
}
