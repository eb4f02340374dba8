/*
 * Auto-sized caption label with no margin, anchored and text-aligned bottom-left so it hugs the
 * bottom of its layout cell; the overloads default parent to null and padding to empty.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EvmeDex.Ui
{
	[DesignerCategory("NotDesignable")]
	public class CaptionLabel : Label
	{
		public CaptionLabel(string text)
			: this(text, null, Padding.Empty)
		{
		}

		public CaptionLabel(string text, Control parent)
			: this(text, parent, Padding.Empty)
		{
		}

		public CaptionLabel(string text, Padding padding)
			: this(text, null, padding)
		{
		}

		public CaptionLabel(string text, Control parent, Padding padding)
		{
			Parent = parent;
			Padding = padding;
			Margin = Padding.Empty;
			AutoSize = true;
			Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
			TextAlign = ContentAlignment.BottomLeft;
			Text = text;
		}
	}
}
