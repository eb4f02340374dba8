/*
 * Lets the user pick a certificate file and install it, passing the checkbox state as the
 * local-machine-store flag. The browse button fills the path box, and each text change enables or
 * disables the install button. On install, the file is read and parsed through PkiFactory and then
 * handed to Config.DefaultCertificateEnrollment. Any failure while reading, parsing or installing
 * is logged and shown in an error dialog. The form stays open after both success and failure, so
 * another certificate can be installed.
 */
using System;
using System.Windows.Forms;
using log4net;
using System.IO;
using EvmeDex.Asn1;
using EvmeDex.Enroll;

namespace EvmeDex.Ui.Enroll
{
    public partial class CertificateInstallerForm : Form
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (CertificateInstallerForm));

        public CertificateInstallerForm()
        {
            InitializeComponent();
            Icon = Resources.ImageResources.EvmeDexIcon;
        }

        private void tbxCertFileName_TextChanged(object sender, EventArgs e)
        {
            // Any non-empty text enables install, including whitespace or a path that does not
            // exist; such input fails later in LoadCertificateFromFile.
            btnOk.Enabled = !tbxCertFileName.Text.Equals(string.Empty);
        }

        private void btnSelectCert_Click(object sender, EventArgs e)
        {
            // Cancelling the file dialog leaves the current path unchanged.
            if (ofdCert.ShowDialog() == DialogResult.OK)
            {                
                tbxCertFileName.Text = ofdCert.FileName;
            }
        }

        private void btnOk_Click(object sender, EventArgs args)
        {
            try
            {
                // Read or parse failures arrive here as ArgumentException and are handled by the
                // same catch as install errors.
                var cert = LoadCertificateFromFile();

                Config.DefaultCertificateEnrollment
                        .InstallCertificate(cert, cbxUseLocalMachineStore.Checked);

                MessageBox.Show("Сертификат успешно установлен.");
            }
            catch (Exception e)
            {
                Log.Error("Произошла ошибка при установке сертификата:", e);
                ErrorInfoForm.ShowException("Произошла ошибка при установке сертификата:", e, this);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private Certificate LoadCertificateFromFile()
        {
            // Open and parse errors are both rewrapped as ArgumentException, with the path and the
            // inner message in the text and the original exception as InnerException.
            try
            {
                // The stream is disposed as soon as CreateCertificate returns, so everything
                // needed must be read before it returns.
                using (FileStream sr = File.OpenRead(tbxCertFileName.Text))
                {
                    return PkiFactory.CreateCertificate(sr);
                }
            }
            catch (Exception e)
            {
                // ReSharper disable LocalizableElement
                throw new ArgumentException(string.Format("Не удалось прочитать файл устанавливаемого сертификата {0}. {1}", tbxCertFileName.Text, e.Message), e);
                // ReSharper restore LocalizableElement
            }
        }
    }
}
