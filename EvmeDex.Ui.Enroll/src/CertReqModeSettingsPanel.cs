/*
 * Shows the certificate request modes as radio buttons, one per mode, and reads or applies the
 * chosen mode as CertReqModeSettings. The constructor creates five buttons keyed by mode in
 * rbModes_, checks Universal, and then adds a smaller-font note. Every button's CheckedChanged
 * goes to UpdateSelectedMode, which stores the checked button in rbChecked_ and unchecks the rest.
 * The Settings getter turns that button's Tag back into a mode, and the setter checks the matching
 * button.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

using EvmeDex.Configuration;


namespace EvmeDex.Ui.Enroll
{
	internal class CertReqModeSettingsPanel : StretchedTableLayoutPanel
	{
		public CertReqModeSettingsPanel([NotNull] HelpProvider helpProvider, CertReqMode defaultCertReqMode) : base(1, 0)
		{
			if (helpProvider == null) throw new ArgumentNullException("helpProvider");

			helpProvider_ = helpProvider;
			defaultCertReqMode_ = defaultCertReqMode;			
			// Maps each mode to its button; Add throws on a duplicate mode, so each mode has at
			// most one button.
			rbModes_ = new Dictionary<CertReqMode, RadioButtonWithHint>();

			Padding = new Padding(2);
			SetupModeSelectionRadioButtons();

			var lblNote = new CaptionLabel("* После смены режима перезапустите программу.", this, new Padding(5, 10, 2, 2));
			lblNote.Font = new System.Drawing.Font(lblNote.Font.FontFamily, lblNote.Font.Size - 1, lblNote.Font.Style);
		}

		private void SetupModeSelectionRadioButtons()
		{
			SetupCertReqModeRadioButton(CertReqMode.Universal, "Стандартный");
			SetupCertReqModeRadioButton(CertReqMode.KeClient, "Специальный для абонентов системы «Сфера-Отчет» (Офлайн)");
			SetupCertReqModeRadioButton(CertReqMode.KeGovAgency, "Специальный для сотрудников контролирующих органов (Офлайн)");
			SetupCertReqModeRadioButton(CertReqMode.V3, "Специальный для пользователей других информационных систем (Офлайн)");
			SetupCertReqModeRadioButton(CertReqMode.OfflineV3, "Специальный для госторгов (Офлайн)");

			// Checking Universal fires UpdateSelectedMode, so rbChecked_ is set before Settings
			// can be read.
			rbModes_[CertReqMode.Universal].Checked = true;
		}

		private void SetupCertReqModeRadioButton(CertReqMode certReqMode, string text)
		{			
			var margin = new Padding(3, 5, 3, 0);
			var rbMode = new RadioButtonWithHint("Подробнее о режимах программы")
			{
				Parent = this,
				Margin = margin,
				Tag = certReqMode,
				Text = text
			};
			rbMode.CheckedChanged += UpdateSelectedMode;
			rbMode.HelpRequested += (sender, args) => helpProvider_.ShowHelp("Common.html");

			rbModes_.Add(certReqMode, rbMode);
		}

		private void UpdateSelectedMode(object sender, EventArgs e)
		{
			var radioButton = (RadioButtonWithHint)sender;
			// Unchecking the others below raises CheckedChanged for them again, but with Checked
			// false those calls do nothing, so there is no recursion.
			if (radioButton.Checked)
			{
				rbChecked_ = radioButton;

				// Uncheck all the other radiobuttons
				foreach (RadioButtonWithHint rbMode in rbModes_.Values.Where(rbMode => !ReferenceEquals(rbMode, radioButton)))
				{
					rbMode.Checked = false;
				}
			}
		}

		public CertReqModeSettings Settings
		{
			get { return new CertReqModeSettings { CertReqMode = (CertReqMode)rbChecked_.Tag }; }
			set
			{
				// A missing mode falls back to the constructor's default, and any mode without a
				// button falls back to Universal. Checking the button goes through
				// UpdateSelectedMode, which updates rbChecked_.
				CertReqMode certReqMode = value.CertReqMode ?? defaultCertReqMode_;
				RadioButtonWithHint rbMode;
				if (!rbModes_.TryGetValue(certReqMode, out rbMode))
				{
					rbMode = rbModes_[CertReqMode.Universal];
				}
				rbMode.Checked = true;
			}
		}
		
		private readonly HelpProvider helpProvider_;
		private readonly CertReqMode defaultCertReqMode_;
		private readonly Dictionary<CertReqMode, RadioButtonWithHint> rbModes_;
		private RadioButtonWithHint rbChecked_;
	}
}
