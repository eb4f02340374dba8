using System.ComponentModel;
using System.Windows.Forms;

namespace EvmeDex.Ui
{
	/// <summary>
	/// Auto-sized, always-underlined link label with no padding; spacing comes from its margin, 5
	/// pixels on every side by default.
	/// </summary>
	[DesignerCategory("NotDesignable")]
	public class PaddedLinkLabel : LinkLabel
	{
		public PaddedLinkLabel(Control parent, string text)
			: this(parent, text, new Padding(5))
		{
		}

		public PaddedLinkLabel(Control parent, string text, Padding padding)
		{
			Parent = parent;
			Margin = padding;
			Padding = Padding.Empty;
			AutoSize = true;
			Text = text;
			LinkBehavior = LinkBehavior.AlwaysUnderline;
		}
	}
}
