namespace EvmeDex.Ui.Wizardry {
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Base class for all of your wizard pages. Goal is to give you a very clean control
	/// that's as close to the context of the page as possible. So, all you options are 
	/// here, on the page itself.
	/// </summary>
	[DesignerCategory("NotDesignable")]
	public abstract class WizardPage : Panel {

		#region Fields

		/// <summary>
		/// Set only through Owner, which also reparents the page into the wizard's page panel.
		/// </summary>
		private Wizard owner_;
		/// <summary>
		/// Created by derived constructors; stays null unless a subclass assigns it.
		/// </summary>
		protected Panel pnlBody_;

		#endregion

		/// <summary>
		/// Default constructor. Sets some sane design-time defaults.
		/// </summary>
		protected WizardPage() {
			this.AutoSize = true;
			this.DoubleBuffered = true;
			this.Dock = DockStyle.Fill;
			this.Margin = Padding.Empty;
			this.Padding = Padding.Empty;
		}

		public Wizard Owner {
			get { return owner_; }
			set {
				owner_ = value;
				// Clearing the owner also detaches the page from its parent, so an unowned page is
				// never left showing in a wizard.
				this.Parent = (owner_ == null) ? null : owner_.PagePanel;
			}
		}

		protected Panel PageBodyPanel {
			get { return pnlBody_; }
		}

		/// <summary>
		/// Title for this page. Appears inside the header panel of the
		/// wizard (for welcome/complete pages, this is the title in the
		/// main area of the wizard page).
		/// </summary>
		public string Title {
			get { return title_; }
			protected set {
				// Null is stored as empty so the painting code can measure and draw the title
				// without null checks.
				if (value == null) {
					value = string.Empty;
				}

				// Skipping unchanged values avoids a needless repaint.
				if (title_ == value) {
					return;
				}

				title_ = value;
				this.Invalidate();
			}
		}

		private string title_ = string.Empty;

		/// <summary>
		/// Description, appears on the main area of the page. The description
		/// is shown for all pages.
		/// </summary>
		public string Description {
			get { return description_; }
			protected set {
				// Same rule as Title: null becomes empty, and only a real change triggers a
				// repaint.
				if (value == null) {
					value = string.Empty;
				}

				if (description_ == value) {
					return;
				}

				description_ = value;
				this.Invalidate();
			}
		}

		private string description_ = string.Empty;

		/// <summary>
		/// Default hooks do nothing; pages override them to react to page switches.
		/// </summary>
		public virtual void OnBeforeSwitchPages(Wizard.BeforeSwitchPagesEventArgs e) { }
		public virtual void OnAfterSwitchPages(Wizard.AfterSwitchPagesEventArgs e) { }
	}
}
