/*
 * Lays out welcome and finish pages as a fixed-width picture strip docked left beside a body
 * filling the rest, which paints the page's title above its description. Both panels read the
 * wizard's image and fonts on each paint, falling back to a placeholder outline and the panel's
 * own font when no wizard is attached.
 */
namespace EvmeDex.Ui.Wizardry {

	using System.Drawing;
	using System.Windows.Forms;
	using System;

	public abstract class WelcomeFinishWizardPage : WizardPage {

		/// <summary>
		/// The body is added before the glyph panel because WinForms docks the last-added control
		/// first, so the strip claims its left edge and the fill body gets the remainder.
		/// </summary>
		protected WelcomeFinishWizardPage()
			: base() {
			// control structure
			pnlBody_ = new BodyPanel(this) {
				Parent = this
			};

			var pnlGlyph = new GlyphPanel(this) {
				Parent = this
			};
		}

		#region UI
		private class GlyphPanel : WizardPagePanel {

			private const int WELCOME_GLYPH_WIDTH = 164;

			public GlyphPanel(WizardPage owner)
				: base(owner) {
				this.Width = WELCOME_GLYPH_WIDTH;
				this.Dock = DockStyle.Left;
			}

			protected override void OnPaint(PaintEventArgs e) {
				base.OnPaint(e);

				// The picture is stretched to the strip's fixed width and the panel's full height.
				var rcImage = new Rectangle(0, 0, WELCOME_GLYPH_WIDTH, this.Height);
				var imgWelcome = default(Image);

				// icon
				if ((Owner != null) && (Owner.Owner != null)) {
					imgWelcome = Owner.Owner.WelcomeImage;
				}

				if (imgWelcome != null) {
					e.Graphics.DrawImage(imgWelcome, rcImage);
				} else {
					ControlPaint.DrawFocusRectangle(e.Graphics, rcImage);
				}
			}
		}

		private class BodyPanel : WizardPagePanel {

			public BodyPanel(WizardPage owner)
				: base(owner) {
				this.Dock = DockStyle.Fill;
			}

			protected override void OnPaint(PaintEventArgs e) {
				base.OnPaint(e);

				e.Graphics.FillRectangle(SystemBrushes.Window, this.ClientRectangle);

				var fntBody = this.Font;
				var fntTitle = this.Font;
				if ((Owner != null) && (Owner.Owner != null)) {
					var wd = Owner.Owner;
					fntBody = wd.WelcomeFont;
					fntTitle = wd.WelcomeTitleFont;
				}

				var txtTitle = string.Empty;
				var txtDescription = string.Empty;

				if (Owner != null) {
					txtTitle = Owner.Title;
					txtDescription = Owner.Description;
				}

				const int welcomeMargin = 16;
				var textWidth = this.Width - welcomeMargin;
				var titleHeight = (int)Math.Ceiling(e.Graphics.MeasureString(txtTitle, fntTitle, textWidth, textFormat_).Height);
				var rcTitle = new Rectangle(HEADER_TEXT_PADDING, HEADER_TEXT_PADDING, textWidth, titleHeight);

				e.Graphics.DrawString(txtTitle, fntTitle, SystemBrushes.WindowText, rcTitle, textFormat_);

				var rcDescription = Rectangle.Empty;
				rcDescription.Location = rcTitle.Location;
				// The description starts one padding below the title: with a 30-pixel title, Y is
				// 8 + 30 + 8 = 46, and it gets the panel height minus 46.
				rcDescription.Y += titleHeight + HEADER_TEXT_PADDING;
				rcDescription.Size = new Size(textWidth, this.Height - rcDescription.Y);

				e.Graphics.DrawString(txtDescription, fntBody, SystemBrushes.WindowText, rcDescription, textFormat_);
			}
		}
		#endregion
	}
}
