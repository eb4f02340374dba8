/*
 * A one-row control with a stretching file-name text box and a Browse button that fills it from an
 * open-file dialog. Typing and browsing both raise FileNameChanged, because both go through the
 * text box's TextChanged event.
 */
using System;
using System.Windows.Forms;

namespace EvmeDex.Ui
{
	public class FileNamePicker : StretchedTableLayoutPanel
	{
		public event EventHandler FileNameChanged;

		private readonly TextBox tbxFileName_;
		private readonly OpenFileDialog ofd_;

		public FileNamePicker(string ofdDefaultExt, string ofdFilter, string ofdTitle)
			: base(2, 1)
		{
			SuspendLayout();
			// The first column takes all remaining width so the text box stretches, and the second
			// sizes to the button.
			ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

			// Created once and reused for every browse.
			ofd_ = new OpenFileDialog
			{
				DefaultExt = ofdDefaultExt,
				Filter = ofdFilter,
				Title = ofdTitle
			};

			tbxFileName_ = new TextBox
			{
				Parent = this,
				Margin = new Padding(0, 0, 3, 0),
				Anchor = AnchorStyles.Left | AnchorStyles.Right
			};
			tbxFileName_.TextChanged += (sender, args) => OnFileNameChanged(args);

			var button = new Button
			{
				Parent = this,
				AutoSize = true,
				Margin = Padding.Empty,
				Text = "Обзор...",
				Anchor = AnchorStyles.Left
			};
			button.Click += (sender, args) =>
			                {
			                	// Cancelling the dialog leaves the current text unchanged.
			                	if (ofd_.ShowDialog() == DialogResult.OK)
			                		tbxFileName_.Text = ofd_.FileName;
			                };

			ResumeLayout(false);
		}

		/// <summary>
		/// Raw text, possibly empty or typed by hand; it is not checked for existence here.
		/// </summary>
		public string FileName
		{
			get { return tbxFileName_.Text; }
		}

		/// <summary>
		/// Fires FileNameChanged only if the text was non-empty, since TextChanged is raised only
		/// on an actual change.
		/// </summary>
		public void Reset()
		{
			tbxFileName_.Text = string.Empty;
		}

		protected virtual void OnFileNameChanged(EventArgs args)
		{
			EventHandler handler = FileNameChanged;
			if (handler != null)
				handler(this, args);
		}
	}
}
