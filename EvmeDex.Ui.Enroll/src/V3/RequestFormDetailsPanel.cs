/*
 * Lays out a request form as a two-column grid, with a caption on the left and a value on the
 * right. Rows come from the form's name details, then the optional signature qualification and
 * usage-area rows, then the usage name. For a renewal, a final row holds a link that opens the
 * certificate being renewed. Long values are wrapped by PerformWordWrap.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.Security.Cryptography.X509Certificates;

using EvmeDex.Ui.Enroll;
using EvmeDex.Enroll;
using EvmeDex.Enroll.Interfaces;
using EvmeDex.Enroll.Client;


namespace EvmeDex.Ui.Enroll.V3
{
	[System.ComponentModel.DesignerCategory("NotDesignable")]
	internal partial class RequestFormDetailsPanel : StretchedTableLayoutPanel
	{
		public RequestFormDetailsPanel([NotNull] ImmutableRequestForm requestForm) : base(2, 0)
		{
			ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

			// Put form's name:value pairs
			int row = 0;
			IList<KeyValuePair<string, string>> formDetails = GetNameDetails(requestForm);
			// The loop leaves row equal to the detail count. The optional rows below use row++
			// after adding, so the usage name always lands on the next free row.
			for (; row < formDetails.Count; row++)
			{
				Controls.Add(new CaptionLabel(formDetails[row].Key, new Padding(0, 2, 0, 0)), 0, row);
				Controls.Add(new CaptionLabel(formDetails[row].Value ?? string.Empty, new Padding(8, 2, 0, 0)), 1, row);
			}

			if (requestForm.SubjectSignatureQualification != SubjectSignatureQualification.None)
			{
				string sigType = SubjectSignatureQualificationTranscripter.Transcript(requestForm.SubjectSignatureQualification);
				Controls.Add(new CaptionLabel("Квалификация подписи\r\nвладельца сертификата:", new Padding(0, 6, 0, 2)), 0, row);
				Controls.Add(new CaptionLabel(PerformWordWrap(sigType), new Padding(8, 6, 0, 2)), 1, row++);
			}

			if (CertificateUsageTraits.EtpRequirementsSupportIsNeeded(requestForm.CertificateUsage))
			{
				string usageDesc = EtpSubjectTraitsTranscripter.Transcript(EtpSubjectTraitsExtractor.Extract(requestForm.CertificateUsage.Ekus));
				Controls.Add(new CaptionLabel("Области использования\r\nсертификата:", new Padding(0, 6, 0, 2)), 0, row);
				Controls.Add(new CaptionLabel(PerformWordWrap(usageDesc), new Padding(8, 6, 0, 2)), 1, row++);
			}

			Controls.Add(new CaptionLabel("Область применения\r\nсертификата:", new Padding(0, 8, 0, 2)), 0, row);
			Controls.Add(new CaptionLabel(PerformWordWrap(requestForm.CertificateUsage.Name), new Padding(8, 8, 0, 2)), 1, row);

			if (requestForm.CertificateToRenew != null)
			{
				// The usage name row does not advance row, so ++row moves the renewal link to the
				// row after it.
				Controls.Add(new CaptionLabel("Обновляемый сертификат:", new Padding(0, 6, 0, 2)), 0, ++row);

				var certToRenew = new PaddedLinkLabel(null, requestForm.CertificateToRenew.Subject.Dn[KnownDnAttributes.CommonName], new Padding(8, 6, 0, 2));
				// Makes the whole text a single link.
				certToRenew.Links.Add(0, certToRenew.Text.Length);
				certToRenew.LinkClicked += (sender, args) => X509Certificate2UI.DisplayCertificate(new X509Certificate2(requestForm.CertificateToRenew.DerEncoding));
				Controls.Add(certToRenew, 1, row);
			}						
		}

		private static string PerformWordWrap(string sentence)
		{
			string val = sentence;
			StringBuilder sb = new StringBuilder();
			// Breaks at the last space at or before index 50 and keeps that space at the end of
			// the line; if there is none, it breaks at the first space after index 50; if there is
			// none either, the rest stays on one line. Example: a 70-character value with a space
			// at index 45 gives a 46-character line, then the remaining 24 characters.
			while (val.Length > 50)
			{
				int idx = val.LastIndexOf(' ', 50);
				if (idx > 0)
				{
					sb.AppendLine(val.Substring(0, idx + 1));
					val = val.Substring(idx + 1);
				}
				else
				{
					idx = val.IndexOf(' ', 50);
					if (idx <= 0)
					{
						break;
					}
					sb.AppendLine(val.Substring(0, idx + 1));
					val = val.Substring(idx + 1);
				}
			}

			sb.Append(val);
			return sb.ToString();
		}
	}
}
