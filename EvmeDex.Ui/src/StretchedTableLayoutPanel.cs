/*
 * Table layout panel that fills its parent and grows to fit its contents, with no margin or
 * padding and the given column and row counts.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace EvmeDex.Ui
{
	[DesignerCategory("NotDesignable")]
	public class StretchedTableLayoutPanel : TableLayoutPanel
	{
		public StretchedTableLayoutPanel(int columnCount, int rowCount)
		{
			AutoSize = true;
			Dock = DockStyle.Fill;
			Margin = Padding.Empty;
			Padding = Padding.Empty;
			ColumnCount = columnCount;
			RowCount = rowCount;
		}
	}
}
