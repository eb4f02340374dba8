/*
 * A window that shows a certificate request form in an embedded WebBrowser and opens the print
 * dialog when the document finishes loading. It is built either from a request and secret phrase,
 * rendered to HTML by PkiFormGenerator, or from a file path navigated to as a URI. The
 * constructors are private and share the browser setup through this(), so instances come only from
 * the static Show and ShowModal helpers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using EvmeDex.Asn1;
using EvmeDex.Enroll;

namespace EvmeDex.Ui.Enroll
{
    [DesignerCategory("NotDesignable")]
    public class FormViewerForm : Form
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FormViewerForm));

        public static void Show(CertificateRequest certRequest, string secretPhrase, IWin32Window owner)
        {
            var fvf = new FormViewerForm(certRequest, secretPhrase);
            fvf.Show(owner);
        }

        public static void ShowModal(CertificateRequest certRequest, string secretPhrase, IWin32Window owner)
        {
            var fvf = new FormViewerForm(certRequest, secretPhrase);
            fvf.ShowDialog(owner);
        }

        /// <summary>
        /// Only the file-based helper catches errors. A bad path, such as one that Uri cannot
        /// parse, is logged and reported in an error dialog instead of being thrown to the caller.
        /// </summary>
        public static void ShowModal(string formFilename, IWin32Window owner)
        {
            try
            {
                var fvf = new FormViewerForm(formFilename);
                fvf.ShowDialog(owner);
            }
            catch (Exception e)
            {
                var message = string.Format("Не удалось отобразить бланк {0}:", formFilename);
                Log.Error(message, e);
                ErrorInfoForm.ShowException(message, e, owner);
            }
        }

        private readonly WebBrowser wbForm_;

        private FormViewerForm(string formFilename)
            : this()
        {
            var uri = new Uri(formFilename);
            // The title uses the last URI segment with escapes decoded. For example, a file ending
            // in "ke1.p10.html" gives the title "Бланк - ke1.p10.html".
            Text = string.Format("Бланк - {0}", Uri.UnescapeDataString(uri.Segments[uri.Segments.Length-1]));
            wbForm_.Navigate(uri);
        }

        private FormViewerForm(CertificateRequest certRequest, string secretPhrase)
            : this()
        {
            if (null == certRequest)
                throw new ArgumentNullException("certRequest");

            Text = string.Format("Бланк запроса - {0}", certRequest.Subject.Dn[KnownDnAttributes.CommonName]);
            wbForm_.DocumentText = PkiFormGenerator.CreateForm(certRequest, secretPhrase);
        }

        private FormViewerForm()
        {
            ShowIcon = false;

            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(700, 730);
            MinimumSize = new Size(500, 530);

            wbForm_ = new WebBrowser
            {
                Parent = this,
                Dock = DockStyle.Fill,
                AllowNavigation = true,
                AllowWebBrowserDrop = false
            };

            // This fires both after DocumentText is set and after Navigate completes, so either
            // way the user gets the print dialog once the form has rendered.
            wbForm_.DocumentCompleted += (sender, e) => { wbForm_.ShowPrintDialog(); };
        }
    }
}
