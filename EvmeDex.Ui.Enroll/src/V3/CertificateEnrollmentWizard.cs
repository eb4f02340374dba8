/*
 * Runs the online enrollment wizard: Intro, an optional mode-selection page, token selection,
 * renewee selection, enrollment and finish. The renewee page is skipped unless prolongation mode
 * is chosen. Each later page is set up from earlier pages' choices only when it is entered moving
 * forward. The mode-selection page is always constructed, but it is added to Pages only when
 * prolongation mode is not disabled.
 */
using System;
using System.Windows.Forms;
using EvmeDex.Enroll.Client;
using EvmeDex.Ui.Wizardry;


namespace EvmeDex.Ui.Enroll.V3
{
	internal class CertificateEnrollmentWizard : CertificateEnrollmentWizardBase
	{
		internal enum EnrollmentMode
		{
			Normal,
			Prolongation,
		}


		private readonly IGatewayProxyFactory gatewayProxyFactory_;

		private readonly ModeSelectionWP wpModeSelection_;
		private readonly TokenSelectionWP wpTokenSelection_;
		private readonly ReneweeSelectionWP wpReneweeSelection_;
		private readonly EnrollmentWP wpEnrollment_;


		public CertificateEnrollmentWizard(
            [NotNull] HelpProvider helpProvider,
            [NotNull] ISettingsEditor settingsEditor,
			[NotNull] IGatewayProxyFactory gatewayProxyFactory,
			bool disableProlongationMode)
			: base(helpProvider, "EvmeDexOnline.html", settingsEditor)
		{
			this.wpModeSelection_ = new ModeSelectionWP();
			this.wpTokenSelection_ = new TokenSelectionWP();
			this.wpReneweeSelection_ = new ReneweeSelectionWP();
			this.wpEnrollment_ = new EnrollmentWP();

			if (gatewayProxyFactory == null) {
				throw new ArgumentNullException("gatewayProxyFactory");
			}
			gatewayProxyFactory_ = gatewayProxyFactory;

			Pages.Add(new IntroWP(this.gatewayProxyFactory_));
			if (!disableProlongationMode) {
				Pages.Add(this.wpModeSelection_);
			}
			Pages.AddRange(new WizardPage[]
			{
				this.wpTokenSelection_,
				this.wpReneweeSelection_,
				this.wpEnrollment_,
				new FinishWizardPage(),
			});
		}


		/// <summary>
		/// The skip moves one more step in the direction of travel. With pages Intro 0, Mode 1,
		/// Token 2, Renewee 3 and Enrollment 4, going from 2 to 3 becomes 4, and going back from 4
		/// to 3 becomes 2.
		/// </summary>
		protected override void OnBeforeSwitchPages(Wizard.BeforeSwitchPagesEventArgs e)
		{
			// Skip ReneweeSelectionWP unless prolongation mode is selected on ModeSelectionWP

			WizardPage newPage = Pages[e.NewIndex];

			if (newPage == wpReneweeSelection_ && wpModeSelection_.SelectedMode != EnrollmentMode.Prolongation) {
				e.NewIndex += e.NewIndex > e.OldIndex ? 1 : -1;
			}

			base.OnBeforeSwitchPages(e);
		}


		/// <summary>
		/// Initialization runs only on forward moves, so going back keeps each page's state.
		/// </summary>
		protected override void OnAfterSwitchPages(Wizard.AfterSwitchPagesEventArgs e)
		{
			WizardPage newPage = Pages[e.NewIndex];
			WizardPage oldPage = Pages[e.OldIndex];

			if (newPage == wpTokenSelection_ && e.NewIndex > e.OldIndex) {
				wpTokenSelection_.InitState(wpModeSelection_.SelectedMode == EnrollmentMode.Prolongation);
			}

			if (newPage == wpReneweeSelection_ && e.NewIndex > e.OldIndex) {
				wpReneweeSelection_.InitState(gatewayProxyFactory_, wpTokenSelection_.SelectedTokenId);
			}

			if (newPage == wpEnrollment_ && e.NewIndex > e.OldIndex) {
				var enrollmentController = new EnrollmentController(gatewayProxyFactory_, wpTokenSelection_.SelectedTokenId);
				// Coming straight from token selection means a normal enrollment. Coming from the
				// renewee page passes that page's prolongation controller and secret phrase along
				// as well.
				if (oldPage != wpReneweeSelection_) {
					wpEnrollment_.InitState(enrollmentController);
				}
				else {
					wpEnrollment_.InitState(enrollmentController, wpReneweeSelection_.ProlongationController, wpReneweeSelection_.SecretPhrase);
				}
			}


			base.OnAfterSwitchPages(e);
		}
	}
}
