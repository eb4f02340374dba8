/*
 * Auto-sized label whose spacing comes from inner padding rather than margin; padding defaults to
 * 5 pixels on every side.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace EvmeDex.Ui
{
	[DesignerCategory("NotDesignable")]
	public class PaddedLabel : Label
	{
		public PaddedLabel(Control parent, string text)
			: this(parent, text, new Padding(5))
		{
		}

		public PaddedLabel(Control parent, string text, Padding padding)
		{
			Parent = parent;
			Padding = padding;
			Margin = Padding.Empty;
			AutoSize = true;
			Text = text;
		}
	}
}
