/*
 * Shows the entered key/value pairs as a two-column table so the user can check them on a wizard
 * page. Each FillData call replaces the previous table with a new one sized to the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using EvmeDex;
using EvmeDex.Enroll;
using EvmeDex.Ui.Wizardry;

namespace EvmeDex.Ui.Enroll
{
	internal class DataConfirmationWP: StandardWizardPage
	{
		private TableLayoutPanel pnlTable_ = new TableLayoutPanel();


		public DataConfirmationWP()
		{
			Title = "Проверка данных";
			Description = "Убедитесь в правильности введенных сведений.";
		}

		public void FillData(IList<KeyValuePair<string, string>> data)
		{
			// Detaching the old panel removes it from the page body, so repeated calls don't stack
			// tables.
			pnlTable_.Parent = null;
			pnlTable_ = new StretchedTableLayoutPanel(2, data.Count) { Parent = PageBodyPanel };
			// The key column fits its widest caption, and the value column takes the remaining
			// width.
			pnlTable_.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			pnlTable_.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100.0f));
			// Layout stays suspended while the labels are added, then runs once on resume.
			pnlTable_.SuspendLayout();
			for (int c = 0; c < data.Count; c++)
			{
				pnlTable_.Controls.Add(new CaptionLabel(data[c].Key, new Padding(8, 6, 0, 0)), 0, c);
				pnlTable_.Controls.Add(new CaptionLabel(data[c].Value, new Padding(8, 6, 0, 0)), 1, c);
			}
			pnlTable_.ResumeLayout(true);
		}
	}
}
