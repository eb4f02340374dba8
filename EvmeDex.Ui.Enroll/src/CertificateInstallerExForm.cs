/*
 * A centred top-level window that hosts the certificate installer wizard and hands it the help
 * provider and the gateway proxy factory.
 */
using System;
using System.Windows.Forms;
using EvmeDex.Enroll.Client;
using EvmeDex.Ui.Resources;


namespace EvmeDex.Ui.Enroll
{
	[System.ComponentModel.DesignerCategory("NotDesignable")]
	public class CertificateInstallerExForm : Form
	{
		public CertificateInstallerExForm([NotNull] HelpProvider helpProvider, [NotNull] IGatewayProxyFactory gatewayProxyFactory, bool hideVersionNumber)
		{
			Icon = ImageResources.EvmeDexIcon;

			// With the version shown, a version X gives a title ending in ", vX"; when hidden, the
			// title has no suffix.
			string versionNumberSuffix = hideVersionNumber
				? string.Empty
				: string.Format(", v{0}", EvmeDexVersionInfo.Version);
			Text = string.Format("Установка сертификатов{0}", versionNumberSuffix);

			StartPosition = FormStartPosition.CenterScreen;
			Size = new System.Drawing.Size(700, 550);
			// The window can grow but cannot shrink below its initial 700×550.
			MinimumSize = Size;

			var wizard = new CertificateInstallerExWizard(helpProvider);
			wizard.Parent = this;
			wizard.GatewayProxyFactory = gatewayProxyFactory;
		}
	}
}
