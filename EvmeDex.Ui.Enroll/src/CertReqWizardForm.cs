/*
 * Base window for the certificate request wizards: a fixed-size dialog centred on screen with no
 * maximize box, the product icon and a common title. Subclasses set the size and add the wizard.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EvmeDex.Enroll.Client;
using EvmeDex.Ui.Resources;

namespace EvmeDex.Ui.Enroll
{
    [DesignerCategory("NotDesignable")]
    public abstract class CertReqWizardForm : Form
    {
        protected CertReqWizardForm(bool hideVersionNumber)
            : base()
        {
            // When hideVersionNumber is false, the title ends with ", v" plus the version string.
            // When it is true, the suffix is empty and the title is the bare wizard name.
            var vi = hideVersionNumber ? string.Empty : string.Format(", v{0}", EvmeDexVersionInfo.Version);
            Text = string.Format("Мастер создания запроса на сертификат{0}", vi);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            Icon = ImageResources.EvmeDexIcon;
            StartPosition = FormStartPosition.CenterScreen;
        }
    }
}
