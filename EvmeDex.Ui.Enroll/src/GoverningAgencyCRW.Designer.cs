namespace EvmeDex.Ui.Enroll
{
	using System.Collections.Generic;
	using System.Windows.Forms;

	using EvmeDex.Enroll;
	using EvmeDex.Enroll.Interfaces;

	using EvmeDex.Ui.Wizardry;

	#region CertReqWizards - governing agency

	internal class GoverningAgencyCRW : CertReqWizard
	{
		private readonly KeIfnsDCWP wpdcKeIfns_ = new KeIfnsDCWP();
		private readonly KeOpfrDCWP wpdcKeOpfr_ = new KeOpfrDCWP();
		private readonly KeStatDCWP wpdcKeStat_ = new KeStatDCWP();
		private readonly KeRtnDCWP wpdcKeRtn_ = new KeRtnDCWP();
		private readonly KeMonitoringDCWP wpdcKeMonitoring_ = new KeMonitoringDCWP();

		public GoverningAgencyCRW([NotNull] Ui.HelpProvider helpProvider, [NotNull] ISettingsEditor settingsEditor)
			: base(helpProvider, settingsEditor)
		{
			this.wpReneweeSelection_ = new ReneweeSelectionWP("Мастер поможет вам создать запрос на сертификат, необходимый для приема отчетности через интернет (Отчет-Онлайн).");

			this.wpCertUsageSelection_ = new CertUsageSelectionWP(
				new[]
					{
						new KeyValuePair<CertificateUsage, string>(
							Config.PredefinedCertUsages["ke-ifns"],
							Config.PredefinedCertUsages["ke-ifns"].Name),

						new KeyValuePair<CertificateUsage, string>(
							Config.PredefinedCertUsages["ke-opfr"],
							Config.PredefinedCertUsages["ke-opfr"].Name),

						new KeyValuePair<CertificateUsage, string>(
							Config.PredefinedCertUsages["ke-stat"],
							Config.PredefinedCertUsages["ke-stat"].Name),

						new KeyValuePair<CertificateUsage, string>(
							Config.PredefinedCertUsages["ke-rtn"],
							Config.PredefinedCertUsages["ke-rtn"].Name),

						new KeyValuePair<CertificateUsage, string>(
							Config.PredefinedCertUsages["ke-monitoring"],
							Config.PredefinedCertUsages["ke-monitoring"].Name)
					});

			this.wpFinal_ = new FinalWP(true, new[]
												{
													"Файлы {0} и\r\n{1} отправьте в Удостоверяющий центр\r\nна один из следующих адресов:",
													"\t▪ Центральный Федеральный округ — requests@central-ca.example\r\n\t▪ Остальные регионы — requests@regional-ca.example",
													"Файл {0} распечатайте, подпишите и\r\nпередайте в ваш региональный сервисный центр."
												});

			this.Pages.AddRange(
				new WizardPage[]
					{
						this.wpReneweeSelection_,
						this.wpCertUsageSelection_,
						this.wpdcKeIfns_,
						this.wpdcKeOpfr_,
						this.wpdcKeStat_,
						this.wpdcKeRtn_,
						this.wpdcKeMonitoring_,
						this.wpDataConfirmation_,
						this.wpFinal_
					});

			this.dataCollectionPages_ = new Dictionary<string, DataCollectionWP>
			{
				{ "ke-ifns", this.wpdcKeIfns_ },
				{ "ke-opfr", this.wpdcKeOpfr_ },
				{ "ke-stat", this.wpdcKeStat_ },
				{ "ke-rtn", this.wpdcKeRtn_ },
				{ "ke-monitoring", this.wpdcKeMonitoring_ }
			};
		}

		protected override void OnBeforeSwitchPages(Wizard.BeforeSwitchPagesEventArgs e)
		{
			var oldPage = this.Pages[e.OldIndex];

			if ((oldPage == this.wpCertUsageSelection_ && e.NewIndex > e.OldIndex) ||
					(oldPage == this.wpDataConfirmation_ && e.NewIndex < e.OldIndex))
			{
				var targetCertUsageId = this.wpCertUsageSelection_.SelectedCertUsage.Id;

				if (!this.dataCollectionPages_.TryGetValue(targetCertUsageId, out this.selectedDataCollectionPage_))
				{
					throw new System.ArgumentException(string.Format("Недопустимая область применения сертификата: {0}.", targetCertUsageId));
				}

				e.NewIndex = this.Pages.IndexOf(this.selectedDataCollectionPage_);
			}
			else if (oldPage == this.wpdcKeIfns_ ||
						oldPage == this.wpdcKeOpfr_ ||
						oldPage == this.wpdcKeStat_ ||
						oldPage == this.wpdcKeRtn_ ||
						oldPage == this.wpdcKeMonitoring_)
			{
				e.NewIndex = e.NewIndex > e.OldIndex ? this.Pages.IndexOf(this.wpDataConfirmation_) : this.Pages.IndexOf(this.wpCertUsageSelection_);
			}

			base.OnBeforeSwitchPages(e);
		}
	}

	internal class KeClientDCWP : DataCollectionWP
	{
		public KeClientDCWP()
			: base(15, "ke-client", false)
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
			this.FillTablePanelRow(rix, icSecretPhrase_, hlSecretPhrase_);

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
							new KeyValuePair<string, string>(this.icSecretPhrase_.Caption, this.icSecretPhrase_.InputControl.Text)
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
									},
				CertificateUsageTemplateId = this.targetCertUsageId_
			};

			base.OnBeforeSwitchPages(e);
		}
	}

	internal class KeGoverningAgencyDCWP : DataCollectionWP
	{
		private readonly EvmeDex.Oid ognTypeOid_;
		private readonly string cnPrefix_;
		private readonly AnnotatedInputControl<InputTextBox> icGovAgencyCode_;

		protected KeGoverningAgencyDCWP(string targetCertUsageId, string govAgencyCaption, int govAgencyCodeLength, string cnPrefix, EvmeDex.Oid ognTypeOid)
			: base(9, targetCertUsageId, true)
		{
			this.ognTypeOid_ = ognTypeOid;
			this.cnPrefix_ = cnPrefix;

			this.icCn_.InputControl.Enabled = false;

			this.icGovAgencyCode_ = new AnnotatedInputControl<InputTextBox>(new FixedWidthNumericInputTextBox(govAgencyCodeLength), string.Format("Код {0}", govAgencyCaption), true);
			this.icGovAgencyCode_.InputControl.TextChanged += this.OnGovAgencyCodeInputTextBoxTextChanged;

			this.SuspendLayout();

			var rix = 0;
			this.FillTablePanelRow(rix++, icFio_, hlFio_);
			this.FillTablePanelRow(rix++, icEmail_);
			this.FillTablePanelRow(rix++, icOrgName_);
			this.FillTablePanelRow(rix++, icOrgUnit_);
			this.FillTablePanelRow(rix++, icGovAgencyCode_);
			this.FillTablePanelRow(rix++, icState_);
			this.FillTablePanelRow(rix++, icLocality_);
			this.FillTablePanelRow(rix++, icSecretPhrase_, hlSecretPhrase_);
			this.FillTablePanelRow(rix, icCn_);

			this.ResumeLayout(false);

			this.OnGovAgencyCodeInputTextBoxTextChanged(this.icGovAgencyCode_.InputControl, null);
		}

		public override IEnumerable<KeyValuePair<string, string>> DataConfirmationPageContent
		{
			get
			{
				return new[]
						{
							new KeyValuePair<string, string>(this.icFio_.Caption, this.icFio_.InputControl.Text),
							new KeyValuePair<string, string>(this.icEmail_.Caption, this.icEmail_.InputControl.Text),
							new KeyValuePair<string, string>(this.icOrgName_.Caption, this.icOrgName_.InputControl.Text),
							new KeyValuePair<string, string>(this.icOrgUnit_.Caption, this.icOrgUnit_.InputControl.Text),
							new KeyValuePair<string, string>(this.icGovAgencyCode_.Caption, this.icGovAgencyCode_.InputControl.Text),
							new KeyValuePair<string, string>(this.icState_.Caption, this.icState_.InputControl.Text),
							new KeyValuePair<string, string>(this.icLocality_.Caption, this.icLocality_.InputControl.Text),
							new KeyValuePair<string, string>(this.icSecretPhrase_.Caption, this.icSecretPhrase_.InputControl.Text),
							new KeyValuePair<string, string>(this.icCn_.Caption, this.icCn_.InputControl.Text)
						};
			}
		}

		private void OnGovAgencyCodeInputTextBoxTextChanged(object sender, System.EventArgs args)
		{
			this.icCn_.InputControl.Text = string.Format("{0}{1}", this.cnPrefix_, this.icGovAgencyCode_.InputControl.Text);
		}

		public override void OnBeforeSwitchPages(Wizard.BeforeSwitchPagesEventArgs e)
		{
			var altNameValue = new List<Tuple<System.Security.Cryptography.Oid, string>>();

			if (this.ognTypeOid_ != null)
			{
				altNameValue.Add(new Tuple<System.Security.Cryptography.Oid, string>(new System.Security.Cryptography.Oid(this.ognTypeOid_.Value), this.icGovAgencyCode_.InputControl.Text));
			}

			this.enrollmentData_ = new CertificateRequestData
			{
				SubjectName = new SubjectName
				{
					CommonName = this.icCn_.InputControl.Text,
					Fio = this.icFio_.InputControl.Text,
					Organization = this.icOrgName_.InputControl.Text,
					OrganizationalUnit = this.icOrgUnit_.InputControl.Text,
					Email = this.icEmail_.InputControl.Text,
					Locality = this.icLocality_.InputControl.Text,
					State = this.icState_.InputControl.Text,
					Country = "RU"
				},
				AlternativeNames = altNameValue.ToArray(),
				CertificateUsageTemplateId = this.targetCertUsageId_
			};

			base.OnBeforeSwitchPages(e);
		}

		internal override void FillData(EvmeDex.Asn1.DistinguishedName dn, Dictionary<EvmeDex.Oid, string> altNames)
		{
			base.FillData(dn, altNames);

			this.icGovAgencyCode_.InputControl.Text = string.Empty;

			string ognTypeAltNameValue;

			if (this.ognTypeOid_ != null &&
					altNames.TryGetValue(this.ognTypeOid_, out ognTypeAltNameValue))
			{
				this.icGovAgencyCode_.InputControl.Text = ognTypeAltNameValue;
			}
			else if (dn.HasAttribute(EvmeDex.KnownDnAttributes.CommonName))
			{
				var cn = dn[EvmeDex.KnownDnAttributes.CommonName];
				var prefIx = cn.IndexOf(this.cnPrefix_);

				if (prefIx == 0)
				{
					this.icGovAgencyCode_.InputControl.Text = cn.Substring(this.cnPrefix_.Length);
				}
			}
		}
	}

	internal class KeIfnsDCWP : KeGoverningAgencyDCWP
	{
		public KeIfnsDCWP()
			: base("ke-ifns", "ИФНС", 4, "IFNS_", EvmeDex.Asn1.KonturExternIfnsIdOGN.OID)
		{
		}
	}

	internal class KeOpfrDCWP : KeGoverningAgencyDCWP
	{
		public KeOpfrDCWP()
			: base("ke-opfr", "ОПФР", 5, "PF_", EvmeDex.Asn1.KonturExternOpfrIdOGN.OID)
		{
		}
	}

	internal class KeStatDCWP : KeGoverningAgencyDCWP
	{
		public KeStatDCWP()
			: base("ke-stat", "ТОФСГС", 5, "STAT_", EvmeDex.Asn1.KonturExternStatIdOGN.OID)
		{
		}
	}

	internal class KeRtnDCWP : KeGoverningAgencyDCWP
	{
		public KeRtnDCWP()
			: base("ke-rtn", "ТО Ростехнадзора", 2, "RTN_", EvmeDex.Asn1.KonturExternRtnIdOGN.OID)
		{
		}
	}

	internal class KeMonitoringDCWP : KeGoverningAgencyDCWP
	{
		public KeMonitoringDCWP()
			: base("ke-monitoring", "контролирующего органа", 7, "MONITORING_", null)
		{
		}
	}

	#endregion
}
