/*
 * Lists the current user's personal certificates that have a key pair in the CryptoAPI store and
 * pass ReneweeCertificateValidator. The wizard calls InitState when the page is entered moving
 * forward. On a forward page switch, the selected certificate is turned into a
 * ProlongationRequestController. The wizard reads that controller, together with the secret
 * phrase, for the enrollment page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using log4net;
using EvmeDex.Asn1;
using EvmeDex.Enroll;
using EvmeDex.Enroll.Client;
using EvmeDex.PInvoke.CryptoApi;
using EvmeDex.Ui.Wizardry;


namespace EvmeDex.Ui.Enroll.V3
{
	internal class ReneweeSelectionWP : StandardWizardPage
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ReneweeSelectionWP));


		private readonly CertificateSelectionPanel pnlCertToProlong_;
		private readonly SecretPhrasePanel pnlSecretPhrase_;

		private IGatewayProxyFactory gatewayProxyFactory_;
		private string tokenId_;

		public ReneweeSelectionWP()
			: base(BodyContentStyle.Filled)
		{
			SuspendLayout();

			Title = "Выбор сертификата для продления";

			var tlp = new StretchedTableLayoutPanel(1, 3)
			{
				Parent = PageBodyPanel,
				Padding = new Padding(10),
			};
			tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			tlp.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
			tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));

			new PaddedLabel(
				tlp,
				"Выберите сертификат для продления (в списке показаны сертификаты, у которых\r\n"
					+ "срок действия истекает в течение ближайших трех недель):",
				new Padding(0, 0, 0, 8));

			pnlCertToProlong_ = new CertificateSelectionPanel
			{
				Parent = tlp,
			};
			pnlCertToProlong_.SelectedCertificateChanged += (sender, args) => SyncNavigationButtonsState();

			pnlSecretPhrase_ = new SecretPhrasePanel
			{
				Parent = tlp,
				Margin = new Padding(0, 10, 0, 0)
			};

			ResumeLayout(false);
		}

		public void InitState(IGatewayProxyFactory gatewayProxyFactory, string tokenId)
		{
			// Stores the factory and token id for the controller built in OnBeforeSwitchPages,
			// then syncs Next before the list is refilled.
			this.gatewayProxyFactory_ = gatewayProxyFactory;
			this.tokenId_ = tokenId;
			SyncNavigationButtonsState();

			// Shows a wait cursor while the stores are enumerated. The finally block restores it
			// even if Fill throws.
			Cursor.Current = Cursors.WaitCursor;
			try {
                pnlCertToProlong_.Fill(EnumCertificatesSuitableForProlonbgation());
			}
			finally {
				Cursor.Current = Cursors.Default;
			}
		}

		private void SyncNavigationButtonsState()
		{
			if (this.Owner != null) {
				// Next stays disabled until a certificate is selected.
				this.Owner.NextEnabled = (pnlCertToProlong_.SelectedCertificate != null);
			}
		}

        private static IEnumerable<X509Certificate2> EnumCertificatesSuitableForProlonbgation()
        {
            // Two handles are opened: the .NET X509Store to list certificates, and the CryptoAPI
            // store to check for key pairs.
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                using (var keyStore = CertificateStore.OpenSystemStore(CertificateStore.KnownNames.My, CertificateStore.Location.CurrentUser, CertificateStore.AccessMode.ReadOnly))
                {
                    // The query runs before the finally block closes the store: Mono's Close empties
                    // the collection that Certificates returned.
                    return (from X509Certificate2 c in store.Certificates
                           where HasKeyPair(keyStore, c)
                                && ReneweeCertificateValidator.IsValid(c, true)
                           select c).ToList();
                }
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Привязка ключевой пары по хранилищу CryptoAPI: X509Certificate2.HasPrivateKey под Mono
        /// не видит ключей ГОСТ.
        /// </summary>
        private static bool HasKeyPair(CertificateStore keyStore, X509Certificate2 c)
        {
            // Rebuilds the certificate from its raw bytes, then looks up its context in the
            // CryptoAPI store. The using block disposes the context, and a null context counts as
            // no key pair.
            using (var context = keyStore.FindCertificateContext(PkiFactory.CreateCertificate(c.RawData)))
            {
                return context != null && context.HasKeyPair;
            }
        }


		public ProlongationRequestController ProlongationController { get; private set; }


		public string SecretPhrase
		{
			get { return pnlSecretPhrase_.Text; }
		}

		/// <summary>
		/// Only forward moves build the controller. A failure is logged, shown in an error dialog
		/// and cancels the switch. That includes a missing selection, which would throw inside the
		/// try.
		/// </summary>
		public override void OnBeforeSwitchPages(Wizard.BeforeSwitchPagesEventArgs e)
		{
			if (e.OldIndex > e.NewIndex) { // if moving back, not further, do nothing
				return;
			}

			// Create ProlongationController

			try {
				Certificate certToProlong = PkiFactory.CreateCertificate(pnlCertToProlong_.SelectedCertificate.RawData);
				ProlongationController = new ProlongationRequestController(gatewayProxyFactory_, tokenId_, certToProlong);
			}
			catch (Exception ex) {
				Log.Error("В процессе инициализации контроллера запроса на обновление произошла ошибка:", ex);
				ErrorInfoForm.ShowException("В процессе инициализации контроллера запроса на обновление произошла ошибка:", ex, this);
				e.Cancel = true;
			}
		}
	}
}
