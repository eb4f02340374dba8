/*
 * Lists certificates in a details view, with a button below to view the selected one. Fill
 * replaces the rows and stores each certificate in its row's Tag, which SelectedCertificate reads
 * back from the single selected row. Selection changes, including the clearing done by Fill, go
 * through OnSelectedCertificateChanged, which enables the button and raises
 * SelectedCertificateChanged. Double-clicking a row or pressing the button opens the system
 * certificate dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;


namespace EvmeDex.Ui.Enroll.V3
{
	[System.ComponentModel.DesignerCategory("NotDesignable")]
	internal class CertificateSelectionPanel : StretchedTableLayoutPanel
	{
		public event EventHandler SelectedCertificateChanged;


		public CertificateSelectionPanel() : base(1, 2)
		{
			SuspendLayout();

			// The list row takes all spare height, and the button row sizes to the button.
			RowStyles.Add(new RowStyle(SizeType.Percent, 100));
			RowStyles.Add(new RowStyle(SizeType.AutoSize));

			lvwCerts_ = new ListView
			{
				Parent = this,
				Margin = Padding.Empty,				
				Dock = DockStyle.Fill,
				View = View.Details,
				Scrollable = true,
				MultiSelect = false,
				FullRowSelect = true,
				HideSelection = false,
				HeaderStyle = ColumnHeaderStyle.Nonclickable
			};
			lvwCerts_.Columns.Add("Кому выдан", 200, HorizontalAlignment.Left);
			lvwCerts_.Columns.Add("Кем выдан", 150, HorizontalAlignment.Left);
			// Width -2 sizes the column to its header, and as the last column it takes the
			// remaining width.
			lvwCerts_.Columns.Add("Срок действия", -2, HorizontalAlignment.Left);

			lvwCerts_.DoubleClick += (sender, e) => ShowSelectedCertificate();
			lvwCerts_.SelectedIndexChanged += (sender, args) => OnSelectedCertificateChanged(args);

			btnViewCertificate_ = new Button
			{
				Parent = this,
				AutoSize = true,
				Margin = new Padding(0, 4, 0, 0),
				Anchor = AnchorStyles.Left,
				Text = "Показать сертификат"
			};
			btnViewCertificate_.Click += (sender, e) => ShowSelectedCertificate();

			ResumeLayout();
		}

		public void Fill(IEnumerable<X509Certificate2> certificates)
		{
			lvwCerts_.Items.Clear();
			// Raised after clearing so the button is disabled and listeners learn that the old
			// selection is gone.
			OnSelectedCertificateChanged(EventArgs.Empty);

			foreach (X509Certificate2 cert in certificates)
			{
				var item = new ListViewItem(cert.GetNameInfo(X509NameType.SimpleName, false)) { Tag = cert };
				// The second column is the issuer's simple name, and the third is the expiry date
				// as day.month.year.
				item.SubItems.Add(cert.GetNameInfo(X509NameType.SimpleName, true));
				item.SubItems.Add(cert.NotAfter.ToString("dd.MM.yyyy"));

				lvwCerts_.Items.Add(item);
			}

			if (lvwCerts_.Items.Count > 0)
			{
				lvwCerts_.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
				// After fitting each column to its content, 10 pixels are added as spacing; all
				// resizing is skipped for an empty list.
				lvwCerts_.Columns[0].Width += 10;
				lvwCerts_.Columns[1].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
				lvwCerts_.Columns[1].Width += 10;
				lvwCerts_.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
			}
			
			if (lvwCerts_.Items.Count == 1)
			{
				// A lone certificate is preselected, which raises SelectedIndexChanged and enables
				// the button.
				lvwCerts_.SelectedIndices.Add(0);
			}
		}

		public X509Certificate2 SelectedCertificate
		{
			get
			{
				// MultiSelect is off, so this is null exactly when nothing is selected.
				if (lvwCerts_.SelectedItems.Count != 1)
				{
					return null;
				}

				return (X509Certificate2)lvwCerts_.SelectedItems[0].Tag;
			}
		}

		private void ShowSelectedCertificate()
		{
			if (SelectedCertificate != null)
			{
				X509Certificate2UI.DisplayCertificate(SelectedCertificate, Handle);
			}
		}

		protected virtual void OnSelectedCertificateChanged(EventArgs args)
		{
			btnViewCertificate_.Enabled = SelectedCertificate != null;

			if (SelectedCertificateChanged != null)
			{
				SelectedCertificateChanged(this, args);
			}
		}

		private readonly ListView lvwCerts_;
		private readonly Button btnViewCertificate_;
	}
}
