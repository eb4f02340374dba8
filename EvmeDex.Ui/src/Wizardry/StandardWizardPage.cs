namespace EvmeDex.Ui.Wizardry {
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Windows.Forms;

	public abstract class StandardWizardPage : WizardPage {

		protected StandardWizardPage(BodyContentStyle bodyContentStyle) {
			// control structure
			pnlBody_ = new Panel() {
				AutoSize = true,
				Dock = DockStyle.Fill,
				Margin = Padding.Empty,
				Padding = Padding.Empty
			};

			// Filled docks the body straight into the page; otherwise it sits in the middle
			// AutoSize row of a three-row table whose 50% rows above and below keep it centered
			// vertically.
			if (bodyContentStyle == BodyContentStyle.Filled) {
				pnlBody_.Parent = this;
			} else {
				// We are maintaining PageBodyPanel as the container for our derived
				// pages. But, we're also placing it into a table that centers it
				// vertically in this control.
				var pnlTable = new StretchedTableLayoutPanel(1, 3) {
					Parent = this
				};

				pnlTable.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
				pnlTable.RowStyles.Add(new RowStyle(SizeType.AutoSize));
				pnlTable.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));

				pnlTable.Controls.Add(pnlBody_, 0, 1);
			}

			// Created after the body so that, by WinForms dock order, the Top-docked header claims
			// its strip first and the Fill body takes what is left.
			var pnlHeader = new HeaderPanel(this) {
				Parent = this
			};
		}

		protected StandardWizardPage()
			: this(BodyContentStyle.Default) { }

		#region UI

		protected enum BodyContentStyle {
			Default = 0,
			/// <summary>
			/// An alias, so a default-constructed page is centered vertically.
			/// </summary>
			CenteredVertically = Default,
			Filled = 1
		}

		/// <summary>
		/// The header panel at the top of the form. DO NOT use without a reference to 
		/// an owning wizard page!
		/// </summary>
		private class HeaderPanel : WizardPagePanel {

			private const int HEADER_AREA_HEIGHT = 64;
			private const int HEADER_GLYPH_SIZE = 48;

			/// <summary>
			/// The gap kept around the glyph at the right edge of the header.
			/// </summary>
			private readonly int headerPadding_ = 8;

			public HeaderPanel(WizardPage owner)
				: base(owner) {
				this.Height = HEADER_AREA_HEIGHT;
				this.Dock = DockStyle.Top;

				var llAboutProgram = new PaddedLinkLabel(this, "О программе", new Padding(4)) {
					BackColor = SystemColors.Window,
					Anchor = AnchorStyles.Top | AnchorStyles.Right
				};

				// Placed just left of the glyph. Width is still the default here, and the Right
				// anchor keeps the link aligned once the header is docked and resized.
				llAboutProgram.Location = new Point(this.Width - HEADER_GLYPH_SIZE - headerPadding_ - llAboutProgram.Width, headerPadding_);

				llAboutProgram.LinkClicked += (sender, args) => {
					var gatewayProxyFactory = default(EvmeDex.Enroll.Client.IGatewayProxyFactory);

					// The page may not be attached to a wizard yet; the about form then gets a
					// null factory.
					if ((Owner != null) && (Owner.Owner != null)) {
						gatewayProxyFactory = Owner.Owner.GatewayProxyFactory;
					}

					new AboutForm(gatewayProxyFactory)
						.ShowDialog(this.FindForm());
				};
			}

			protected override void OnPaint(PaintEventArgs e) {
				base.OnPaint(e);

				// setup
				var rcClient = this.ClientRectangle;

				// background and border drawing
				ControlPaint.DrawBorder3D(e.Graphics, rcClient, Border3DStyle.Etched, Border3DSide.Bottom);
				// Leaves the etched bottom border uncovered by the white fill.
				rcClient.Height -= SystemInformation.Border3DSize.Height;

				e.Graphics.FillRectangle(SystemBrushes.Window, rcClient);

				// icon location and size, show place holder if not provided
				var rcGlyph = new Rectangle(0, 0, HEADER_GLYPH_SIZE, HEADER_GLYPH_SIZE);
				rcGlyph.Location = new Point(this.Width - HEADER_GLYPH_SIZE - headerPadding_, headerPadding_);

				// icon
				var imgHeaderIcon = default(Image);
				var fntBody = this.Font;
				var fntTitle = this.Font;
				var hideHeaderDescription = false;
				// Falls back to the control font and a visible description until the page has a
				// wizard.
				if ((Owner != null) && (Owner.Owner != null)) {
					var wd = Owner.Owner;
					imgHeaderIcon = wd.HeaderImage;
					fntBody = wd.HeaderFont;
					fntTitle = wd.HeaderTitleFont;
					hideHeaderDescription = wd.HideHeaderDescription;
				}

				if (imgHeaderIcon != null) {
					e.Graphics.DrawImage(imgHeaderIcon, rcGlyph);
				} else {
					// The dotted rectangle marks the glyph area when no header image is set.
					ControlPaint.DrawFocusRectangle(e.Graphics, rcGlyph);
				}

				// textual elements of rendering
				var txtTitle = string.Empty;
				var txtDescription = string.Empty;

				if (Owner != null) {
					txtTitle = Owner.Title;
					txtDescription = Owner.Description;
				}

				var fmtBody = this.textFormat_;

				if (hideHeaderDescription) {
					// A copy is made so that centering the lone title does not change the shared
					// format used for the description.
					fmtBody = new StringFormat(this.textFormat_) { LineAlignment = StringAlignment.Center };
				}

				// title is drawn as high as it can go until it collides with the glyph area of
				// the header
				var titleHeight = hideHeaderDescription ? rcClient.Height - 16 : (int)Math.Ceiling(e.Graphics.MeasureString(txtTitle, fntTitle, 0, fmtBody).Height);
				var rcTitle = new Rectangle(HEADER_TEXT_PADDING, HEADER_TEXT_PADDING, rcGlyph.Left - HEADER_TEXT_PADDING, titleHeight);

				e.Graphics.DrawString(txtTitle, fntTitle, SystemBrushes.WindowText, rcTitle, fmtBody);

				// description is drawn last in the remaining space
				if (!hideHeaderDescription) {
					var rcDescription = Rectangle.Empty;
					rcDescription.Location = rcTitle.Location;
					rcDescription.Y += titleHeight + HEADER_TEXT_PADDING / 2;
					// Fills from just below the title to the bottom border, e.g. 63 - (8 + 20 + 4)
					// - 4 = 27 for a 20px title.
					rcDescription.Size = new Size(rcTitle.Width, rcClient.Height - rcDescription.Y - HEADER_TEXT_PADDING / 2);

					e.Graphics.DrawString(txtDescription, fntBody, SystemBrushes.WindowText, rcDescription, textFormat_);
				}
			}
		}
		#endregion

		protected void ShowWarning(string msg) {
			MessageBox.Show(this, msg, "Предупреждение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}
	}
}
