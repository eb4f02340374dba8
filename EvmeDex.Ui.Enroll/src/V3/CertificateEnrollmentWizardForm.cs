/*
 * Provides the window frames that host the enrollment wizards. The base form sets the icon, a
 * centered start position and a title with the CA name and, unless hidden, the version. Each
 * derived form fixes its size as the minimum size, places its wizard as a child control and
 * assigns the gateway proxy factory to it. Only the online form passes the prolongation switch.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EvmeDex.Enroll;
using EvmeDex.Enroll.Client;
using EvmeDex.Ui.Resources;


namespace EvmeDex.Ui.Enroll.V3
{
    [DesignerCategory("NotDesignable")]
	public abstract class CertificateEnrollmentWizardFormBase : Form
	{
        protected CertificateEnrollmentWizardFormBase(bool hideVersionNumber)
		{
			Icon = ImageResources.EvmeDexIcon;
			// With hideVersionNumber set, the version part is empty and the title ends with the CA
			// name.
			var versionInfo = hideVersionNumber ? String.Empty : String.Format(", v{0}", EvmeDexVersionInfo.Version);
            Text = String.Format("Получение сертификатов ЭЦП в УЦ {0}{1}", Config.CaName, versionInfo);
			StartPosition = FormStartPosition.CenterScreen;
		}
	}


	public class CertificateEnrollmentWizardForm : CertificateEnrollmentWizardFormBase
	{
		public CertificateEnrollmentWizardForm(
			[NotNull] HelpProvider helpProvider,
			[NotNull] ISettingsEditor settingsEditor,
			[NotNull] IGatewayProxyFactory gatewayProxyFactory,
			bool hideVersionNumber,
			bool disableProlongationMode)
			: base(hideVersionNumber)
		{
			Size = new Size(520, 440);
			// Copies the starting size, so the window can be enlarged but never shrunk below
			// 520×440.
			MinimumSize = Size;

			var caw = new CertificateEnrollmentWizard(helpProvider, settingsEditor, gatewayProxyFactory, disableProlongationMode) { Parent = this };
			caw.GatewayProxyFactory = gatewayProxyFactory;
		}
	}


	public class CertificateEnrollmentOfflineWizardForm : CertificateEnrollmentWizardFormBase
	{
		public CertificateEnrollmentOfflineWizardForm(
			[NotNull] HelpProvider helpProvider,
			[NotNull] ISettingsEditor settingsEditor,
			[NotNull] IGatewayProxyFactory gatewayProxyFactory,
			bool hideVersionNumber)
			: base(hideVersionNumber)
		{
			Size = new Size(520, 550);
			MinimumSize = Size;

			var caw = new CertificateEnrollmentOfflineWizard(helpProvider, settingsEditor) { Parent = this };
			// The offline wizard's constructor takes no factory, so the factory is given only
			// through this property.
			caw.GatewayProxyFactory = gatewayProxyFactory;
		}
	}
}
