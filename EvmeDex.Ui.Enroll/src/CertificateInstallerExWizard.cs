/*
 * A single-page wizard for installing certificates that shows the key container list page and
 * opens the CertificateInstall.html help article when Help is pressed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using EvmeDex.Ui.Wizardry;
using EvmeDex.Ui.Resources;


namespace EvmeDex.Ui.Enroll
{
	internal class CertificateInstallerExWizard : Wizard
	{
		public CertificateInstallerExWizard(HelpProvider helpProvider)
		{
			if (helpProvider == null) throw new ArgumentNullException("helpProvider");

			helpProvider_ = helpProvider;

			HelpVisible = true;

			CancelText = "&Выход";
			
			HideHeaderDescription = true;
			HeaderImage = ImageResources.CertificateEnrollmentWizardHeaderImage;
			// The header title is two points larger than the inherited font and keeps its family
			// and style.
			HeaderTitleFont = new Font(HeaderTitleFont.FontFamily, HeaderTitleFont.Size + 2, HeaderTitleFont.Style);

			Pages.AddRange(new WizardPage[] { wpKeyContainersList_ });
		}

		protected override void OnHelp(EventArgs e)
		{
			helpProvider_.ShowHelp("CertificateInstall.html");

			base.OnHelp(e);
		}

		private readonly HelpProvider helpProvider_;

		private readonly KeyContainersListWP wpKeyContainersList_ = new KeyContainersListWP();

	}
}
