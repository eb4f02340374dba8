/*
 * Returns a certificate's subject key identifier as a hex string, or an empty string when the
 * certificate has no extensions or no such extension.
 */
using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
	internal static class SubjectKeyIdExtractor
	{
	    [NotNull]
		public static string ExtractSubjectKeyId([NotNull] this Certificate certificate)
		{
			if (certificate.Extensions == null) return string.Empty;
			var subjectKeyIdentifier =
                (SubjectKeyIdentifierCE)certificate.Extensions.Find(SubjectKeyIdentifierCE.OID);
			if (subjectKeyIdentifier == null)
				return string.Empty;
			return subjectKeyIdentifier.ToHexString(0);
		}
	}
}
