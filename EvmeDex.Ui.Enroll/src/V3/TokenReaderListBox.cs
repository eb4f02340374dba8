using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using EvmeDex.Enroll;

namespace EvmeDex.Ui.Enroll.V3
{
	[DesignerCategory("NotDesignable")]
	public class TokenReaderListBox : ListBox
	{
		/// <summary>
		/// One list instance stays bound as DataSource and is only refilled, never replaced.
		/// </summary>
		private readonly List<KeyValuePair<string, TokenReader>> dataSource_ = new List<KeyValuePair<string, TokenReader>>();

		public TokenReaderListBox()
		{
			Margin = Padding.Empty;
			Dock = DockStyle.Fill;
			SelectionMode = SelectionMode.One;
			ScrollAlwaysVisible = true;
			IntegralHeight = false;
			DisplayMember = "Key";
			ValueMember = "Value";
			DataSource = dataSource_;
		}

		public TokenReader SelectedTokenReader
		{
			// Null when nothing is selected.
			get { return (TokenReader)SelectedValue; }
		}

		public void Clear()
		{
			// The selection is cleared and announced before the data is emptied, so listeners get
			// null instead of a stale reader.
			SelectedIndex = -1;
			OnSelectedValueChanged(System.EventArgs.Empty);

			dataSource_.Clear();
			RefreshItems();
			Refresh();
		}

		public void Fill(IEnumerable<TokenReader> tokenReaders)
		{
			dataSource_.Clear();
			dataSource_.AddRange(tokenReaders.Select(r => new KeyValuePair<string, TokenReader>(r.Name, r)));

			((CurrencyManager)BindingContext[dataSource_]).Refresh();
			Refresh();

			// A single reader is selected automatically. With none or several, nothing is
			// selected.
			if (dataSource_.Count == 1)
			{
				SelectedIndex = 0;
			}

			// Raised once the list is settled, as Clear does, so listeners see the final selection:
			// a lone reader selected, none while several wait for the user's choice.
			OnSelectedValueChanged(System.EventArgs.Empty);
		}
	}
}
