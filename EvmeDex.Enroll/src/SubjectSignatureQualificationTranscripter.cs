/*
 * Turns a flags value of signature qualifications into a comma-separated list of Russian role
 * titles. None has its own fixed text. Otherwise each meaningful qualification whose bits overlap
 * the value is listed, in array order. ResponsibleExecutor is named only when none of those
 * matched.
 */
namespace EvmeDex.Enroll
{
	using System.Collections.Generic;
	using System.Text;

	using EvmeDex.Enroll.Interfaces;

	public static class SubjectSignatureQualificationTranscripter
	{
		private static readonly Dictionary<SubjectSignatureQualification, string> TranscriptMap =
			new Dictionary<SubjectSignatureQualification, string>
			{
				{ SubjectSignatureQualification.None, "Квалификация подписи не задана" },
				{ SubjectSignatureQualification.Executive, "Руководитель" },
				{ SubjectSignatureQualification.ChiefAccountant, "Главный бухгалтер" },
				{ SubjectSignatureQualification.ExecutiveAndChiefAccountant, "Руководитель и главный бухгалтер" },
				{ SubjectSignatureQualification.AuthorizedRepresentative, "Уполномоченный представитель" },
				{ SubjectSignatureQualification.SoleProprietor, "Индивидуальный предприниматель" },
				{ SubjectSignatureQualification.ResponsibleExecutor, "Ответственный исполнитель" },
			};

		/// <summary>
		/// Sets both which flags count and the order of titles in the output; ResponsibleExecutor
		/// is absent here and handled below as a fallback.
		/// </summary>
		private static readonly SubjectSignatureQualification[] MeaningfulQualifications =
			{
				SubjectSignatureQualification.Executive,
				SubjectSignatureQualification.ChiefAccountant, 
				SubjectSignatureQualification.ExecutiveAndChiefAccountant,
				SubjectSignatureQualification.AuthorizedRepresentative,
				SubjectSignatureQualification.SoleProprietor
			};

		public static string Transcript(this SubjectSignatureQualification signatureQualification)
		{
			if (signatureQualification == SubjectSignatureQualification.None)
			{
				return TranscriptMap[SubjectSignatureQualification.None];
			}

			var sb = new StringBuilder();

			foreach (var qualification in MeaningfulQualifications)
			{
				// Any shared bit counts, so a combined entry such as ExecutiveAndChiefAccountant
				// is listed whenever its bits overlap the value at all.
				if ((signatureQualification & qualification) != 0)
				{
					sb.Append(string.Format("{0}, ", TranscriptMap[qualification]));
				}
			}

			// Если ни одна должность не подошла, но указано, что эта подпись ответственного исполнителя
			
			if (sb.Length == 0 && (signatureQualification & SubjectSignatureQualification.ResponsibleExecutor) != 0)
			{
				sb.Append(string.Format("{0}, ", TranscriptMap[SubjectSignatureQualification.ResponsibleExecutor]));
			}

			// Each title is appended with ", ", so the last two characters are cut off: "A, B, "
			// becomes "A, B".
			return sb.ToString(0, sb.Length - 2);
		}
	}
}
