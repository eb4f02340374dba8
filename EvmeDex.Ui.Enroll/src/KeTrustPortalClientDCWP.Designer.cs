namespace EvmeDex.Ui.Enroll
{
	using System.Collections.Generic;
	using System.Windows.Forms;

	using EvmeDex.Enroll;
	using EvmeDex.Enroll.Interfaces;

	using EvmeDex.Ui.Wizardry;

	internal class KeTrustPortalClientDCWP : DataCollectionWP
	{
		public KeTrustPortalClientDCWP()
			: base(16, "ke-pdu-client", false)
		{
			this.SuspendLayout();

			this.icCn_.Disable();

			var rix = 0;
			this.FillTablePanelRow(rix++, icFio_, hlFio_);
			this.FillTablePanelRow(rix++, icTitle_);
			this.FillTablePanelRow(rix++, icEmail_);
			this.FillTablePanelRow(rix++, icPersonalInn_);
			this.FillTablePanelRow(rix++, icOrgName_);
			this.FillTablePanelRow(rix++, icOrgInn_);
			this.FillTablePanelRow(rix++, icOrgKpp_, hlOrgKpp_);
			this.FillTablePanelRow(rix++, icFssInsurantRegNumber_);
			this.FillTablePanelRow(rix++, icFssSubdivisionCode_);
			this.FillTablePanelRow(rix++, icOrgUnit_);
			this.FillTablePanelRow(rix++, icOrgAddress_);
			this.FillTablePanelRow(rix++, icState_);
			this.FillTablePanelRow(rix++, icLocality_);
			this.FillTablePanelRow(rix++, icCn_);
			this.FillTablePanelRow(rix++, icSecretPhrase_, hlSecretPhrase_);
			this.FillTablePanelRow(rix, icTrustPortalUserId_, hlTrustPortalUserId_);

			this.ResumeLayout(false);
		}

		public override bool IsCertificateOwnerSoleProprietor
		{
			get
			{
				return this.icOrgInn_.InputControl.Text.Length == 12;
			}
		}

		public override IEnumerable<KeyValuePair<string, string>> DataConfirmationPageContent
		{
			get
			{
				return new[]
				{
					new KeyValuePair<string, string>(this.icFio_.Caption, this.icFio_.InputControl.Text),
					new KeyValuePair<string, string>(this.icTitle_.Caption, this.icTitle_.InputControl.Text),
					new KeyValuePair<string, string>(this.icEmail_.Caption, this.icEmail_.InputControl.Text),
					new KeyValuePair<string, string>("ИНН - КПП - ИНН ФЛ:", string.Format("{0}-{1}-{2}", this.icOrgInn_.InputControl.Text, this.icOrgKpp_.InputControl.Text, this.icPersonalInn_.InputControl.Text)),
					new KeyValuePair<string, string>(this.icFssInsurantRegNumber_.Caption, this.icFssInsurantRegNumber_.InputControl.Text),
					new KeyValuePair<string, string>(this.icFssSubdivisionCode_.Caption, this.icFssSubdivisionCode_.InputControl.Text),
					new KeyValuePair<string, string>(this.icOrgName_.Caption, this.icOrgName_.InputControl.Text),
					new KeyValuePair<string, string>(this.icOrgUnit_.Caption, this.icOrgUnit_.InputControl.Text),
					new KeyValuePair<string, string>(this.icOrgAddress_.Caption, this.icOrgAddress_.InputControl.Text),
					new KeyValuePair<string, string>(this.icState_.Caption, this.icState_.InputControl.Text),
					new KeyValuePair<string, string>(this.icLocality_.Caption, this.icLocality_.InputControl.Text),
					new KeyValuePair<string, string>(this.icCn_.Caption, this.icFio_.InputControl.Text),
					new KeyValuePair<string, string>(this.icSecretPhrase_.Caption, this.icSecretPhrase_.InputControl.Text),
					new KeyValuePair<string, string>(this.icTrustPortalUserId_.Caption, this.icTrustPortalUserId_.InputControl.Text)
				};
			}
		}

		public override void OnBeforeSwitchPages(Wizard.BeforeSwitchPagesEventArgs e)
		{
			var inn = this.icOrgInn_.InputControl.Text;
			var altName = string.Format("{0}-{1}-{2}", inn, this.icOrgKpp_.InputControl.Text, this.icPersonalInn_.InputControl.Text);

			this.enrollmentData_ = new CertificateRequestData
			{
				SubjectName = new SubjectName
				{
					CommonName = this.icCn_.InputControl.Text,
					Fio = this.icFio_.InputControl.Text,
					Inn = new CertificateOwnerInnFormatNPR().Satisfied(inn) ? inn : "0",
					Title = this.icTitle_.InputControl.Text,
					Organization = this.icOrgName_.InputControl.Text,
					OrganizationalUnit = this.icOrgUnit_.InputControl.Text,
					PostalAddress = this.icOrgAddress_.InputControl.Text,
					Email = this.icEmail_.InputControl.Text,
					Locality = this.icLocality_.InputControl.Text,
					State = this.icState_.InputControl.Text,
					Country = "RU",
					FssInsurantRegNumber = this.icFssInsurantRegNumber_.InputControl.Text,
					FssSubdivisionCode = this.icFssSubdivisionCode_.InputControl.Text
				},
				AlternativeNames = new[]
									{
										new Tuple<System.Security.Cryptography.Oid, string>(new System.Security.Cryptography.Oid(EvmeDex.Asn1.KonturExternClientIdOGN.OID.Value), altName),
										new Tuple<System.Security.Cryptography.Oid, string>(new System.Security.Cryptography.Oid(EvmeDex.Asn1.PrincipalNameOGN.OID.Value), this.icTrustPortalUserId_.InputControl.Text),
									},
				CertificateUsageTemplateId = this.targetCertUsageId_
			};

			base.OnBeforeSwitchPages(e);
		}
	}
}
