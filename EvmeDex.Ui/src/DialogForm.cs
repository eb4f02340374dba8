using System.ComponentModel;
using System.Windows.Forms;

namespace EvmeDex.Ui
{
	/// <summary>
	/// Base for code-built modal dialogs: fixed border, no min/max boxes, centered on the owner,
	/// sized to content.
	/// </summary>
	[DesignerCategory("NotDesignable")]
	public abstract class DialogForm : Form
	{
		protected DialogForm()
		{
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			// GrowAndShrink with AutoSize lets the form both expand and contract to fit its child
			// controls.
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			
			AutoSize = true;
		}

		/// <summary>
		/// Mono при AutoSize не ограничивает размер формы снизу MinimumSize, как это делает .NET.
		/// </summary>
		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			base.SetBoundsCore(x, y, System.Math.Max(width, MinimumSize.Width), System.Math.Max(height, MinimumSize.Height), specified);
		}
	}
}
