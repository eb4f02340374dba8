/*
 * A form that hosts the governing-agency certificate request wizard. It sets a smaller window than
 * the client form, parents a GoverningAgencyCRW to itself and passes it the gateway proxy factory.
 */
using System.Windows.Forms;
using EvmeDex.Enroll.Client;

namespace EvmeDex.Ui.Enroll
{
    public class GovAgencyCRWF : CertReqWizardForm
    {
        public GovAgencyCRWF([NotNull] HelpProvider helpProvider, [NotNull] ISettingsEditor settingsEditor, [NotNull] IGatewayProxyFactory gatewayProxyFactory, bool hideVersionNumber)
            : base(hideVersionNumber)
        {
            Size = new System.Drawing.Size(510, 410);
            var root = new GoverningAgencyCRW(helpProvider, settingsEditor);
            root.Parent = this;
            root.GatewayProxyFactory = gatewayProxyFactory;
        }
    }
}
