// Stand-in for TextMesh Pro's TMP_Text: holds its text; alpha reads and writes color.a. No rendering.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro {
	public abstract class TMP_Text : MaskableGraphic {
		[SerializeField]
		protected string m_text = "";

		public virtual string text {
			get { return this.m_text; }
			set { this.m_text = value; }
		}

		public float alpha {
			get { return this.color.a; }
			set { Color c = this.color; this.color = new Color(c.r, c.g, c.b, value); }
		}
	}
}
