/*
 * A wizard page collects a certificate requester's personal, organization and region details,
 * common name, secret phrase and trust portal user id as eleven input rows.
 * DataConfirmationPageContent reads each control's caption and current text into caption and value
 * pairs for a confirmation listing. OnBeforeSwitchPages copies the same texts into a new
 * CertificateRequestData in enrollmentData_ and then hands over to the base handler. Adding or
 * removing a field means changing the constructor rows, the confirmation list and the request
 * mapping together.
 */
using System;
using System.Collections.Generic;
	using Asn1 = EvmeDex.Asn1;

namespace EvmeDex.Ui.Enroll
{
	internal class TrustPortalClientDCWP : DataCollectionWP
	{
		public TrustPortalClientDCWP()
			: base(11, "pdu-client", true)
		{
			// Layout is suspended while all rows are added and resumed once at the end, so the
			// panel is not re-laid out after every row.
			SuspendLayout();

			int row = 0;
			// Only the name, secret phrase and user id rows pass a second control after the input
			// control.
			FillTablePanelRow<InputTextBox>(row++, icFio_, hlFio_);
			FillTablePanelRow<InputTextBox>(row++, icTitle_);
            FillTablePanelRow<InputTextBox>(row++, icEmail_);
			FillTablePanelRow<InputTextBox>(row++, icOrgName_);
			FillTablePanelRow<InputTextBox>(row++, icOrgUnit_);
			FillTablePanelRow<InputTextBox>(row++, icOrgAddress_);
			// The region row uses a RegionComboBox, and its Text is what ends up in
			// SubjectName.State.
			FillTablePanelRow<RegionComboBox>(row++, icState_);
			FillTablePanelRow<InputTextBox>(row++, icLocality_);
			FillTablePanelRow<InputTextBox>(row++, icCn_);
			FillTablePanelRow<InputTextBox>(row++, icSecretPhrase_, hlSecretPhrase_);
            // The last row uses row without incrementing, because it is the final index, 10.
            FillTablePanelRow<TrustPortalUserIdInputTextBox>(row, icTrustPortalUserId_, hlTrustPortalUserId_);

			ResumeLayout(false);
		}


		public override IEnumerable<KeyValuePair<string, string>> DataConfirmationPageContent
		{
			get
			{
                // The order here sets the order of rows on the confirmation page. The secret
                // phrase is shown in plain text.
                return new []
                {
					new KeyValuePair<string, string>(icFio_.Caption, icFio_.InputControl.Text),
                    new KeyValuePair<string, string>(icTitle_.Caption, icTitle_.InputControl.Text),
                    new KeyValuePair<string, string>(icEmail_.Caption, icEmail_.InputControl.Text),
					new KeyValuePair<string, string>(icOrgName_.Caption, icOrgName_.InputControl.Text),
					new KeyValuePair<string, string>(icOrgUnit_.Caption, icOrgUnit_.InputControl.Text),
					new KeyValuePair<string, string>(icOrgAddress_.Caption, icOrgAddress_.InputControl.Text),
					new KeyValuePair<string, string>(icState_.Caption, icState_.InputControl.Text),
					new KeyValuePair<string, string>(icLocality_.Caption, icLocality_.InputControl.Text),
					new KeyValuePair<string, string>(icCn_.Caption, icCn_.InputControl.Text),
					new KeyValuePair<string, string>(icSecretPhrase_.Caption, icSecretPhrase_.InputControl.Text),
					new KeyValuePair<string, string>(icTrustPortalUserId_.Caption, icTrustPortalUserId_.InputControl.Text),
                };
			}
		}


		public override void OnBeforeSwitchPages(Wizardry.Wizard.BeforeSwitchPagesEventArgs e)
		{
			// The request data is rebuilt from scratch on every page switch, whichever way the
			// move goes, so it always reflects the current input. Country is fixed to "RU"
			// whatever region is chosen.
			enrollmentData_ = new EvmeDex.Enroll.Interfaces.CertificateRequestData
			{
				SubjectName = new EvmeDex.Enroll.Interfaces.SubjectName
				{
					CommonName = icCn_.InputControl.Text,
                    Fio = icFio_.InputControl.Text,
                    Title = icTitle_.InputControl.Text,
					Organization = icOrgName_.InputControl.Text,
					OrganizationalUnit = icOrgUnit_.InputControl.Text,
					PostalAddress = icOrgAddress_.InputControl.Text,
                    Email = icEmail_.InputControl.Text,
					Locality = icLocality_.InputControl.Text,
					State = icState_.InputControl.Text,
					Country = "RU"
				},

				AlternativeNames = new[]
                {
                    new EvmeDex.Enroll.Interfaces.Tuple<System.Security.Cryptography.Oid, String>(
                        new System.Security.Cryptography.Oid(Asn1.PrincipalNameOGN.OID.Value),
                        icTrustPortalUserId_.InputControl.Text)
                },

                CertificateUsageTemplateId = targetCertUsageId_,
			};

			// The base call runs after enrollmentData_ is built, so the base handler sees the
			// current input.
			base.OnBeforeSwitchPages(e);
		}
	}
}
