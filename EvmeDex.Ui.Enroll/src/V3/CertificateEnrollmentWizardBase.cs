/*
 * Abstract base that gives enrollment wizards a shared look and two extra actions. Help opens the
 * article passed in by the subclass, and Settings opens the settings editor. It also sets the exit
 * caption, the header image and a header title font two points larger than the inherited one.
 */
using System;
using System.Drawing;

using EvmeDex.Ui.Wizardry;


namespace EvmeDex.Ui.Enroll.V3
{
	internal abstract class CertificateEnrollmentWizardBase : Wizard
	{
		protected CertificateEnrollmentWizardBase([NotNull] HelpProvider helpProvider, string helpArticle, [NotNull] ISettingsEditor settingsEditor) : base(true, true)
		{
			if (helpProvider == null) throw new ArgumentNullException("helpProvider");
			if (settingsEditor == null) throw new ArgumentNullException("settingsEditor");

			helpProvider_ = helpProvider;
			helpArticle_ = helpArticle;
			settingsEditor_ = settingsEditor;

			HelpText = "&Инструкция";
			HelpVisible = true;
			HelpImage = Resources.ImageResources.HelpIcon;

			SettingsVisible = true;
			SettingsImage = Resources.ImageResources.SettingsIcon;

			CancelText = "&Выход";

			HideHeaderDescription = true;
			HeaderImage = Resources.ImageResources.CertificateEnrollmentWizardHeaderImage;
			HeaderTitleFont = new Font(HeaderTitleFont.FontFamily, HeaderTitleFont.Size + 2, HeaderTitleFont.Style);
		}

		protected override void OnHelp(EventArgs e)
		{			
			// The article comes from the subclass; the offline wizard, for example, passes
			// EvmeDexOffline.html.
			helpProvider_.ShowHelp(helpArticle_);

			base.OnHelp(e);
		}

		protected override void OnSettings(EventArgs e)
		{
			settingsEditor_.EditSettings(false);

			base.OnSettings(e);
		}

		private readonly HelpProvider helpProvider_;
		private readonly string helpArticle_;

		private readonly ISettingsEditor settingsEditor_;
	}
}
