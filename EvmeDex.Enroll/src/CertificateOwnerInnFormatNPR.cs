/*
 * Checks a certificate owner's INN: the literal "0" passes, and anything else must be exactly 10
 * or 12 digits and pass ChecksumHelpers.IsInnChecksumValid.
 */
using System.Text.RegularExpressions;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Требование корректности ИНН'а владельца сертификата.
    /// </summary>
    public sealed class CertificateOwnerInnFormatNPR : NamePolicyRequirement
    {
        public bool Satisfied(string data)
        {
            // This test runs before the regex, so "0" passes without any checksum check; null or
            // empty fails at the next test.
            if ("0".Equals(data)) return true;
            if (string.IsNullOrEmpty(data) || !Regex.IsMatch(data, @"^(\d{10}|\d{12})$"))
                return false;
            return ChecksumHelpers.IsInnChecksumValid(data);
        }

        public override string ErrorMessage
        {
            get { return "ИНН должен быть корректным ИНН ЮЛ или ИП, либо равняться '0'."; }
        }
    }
}
