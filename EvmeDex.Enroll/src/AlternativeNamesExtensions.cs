using System.Collections.Generic;
using System.Linq;
using EvmeDex.Asn1;
using EvmeDex.Enroll.Interfaces;

namespace EvmeDex.Enroll
{
    public static class AlternativeNamesExtensions {
        /// <summary>
        /// Gathers all string alternative names which can be extracted.
        /// E.g. all OUS from AlternativeNames is returned with dedicated OID for OID.OU.
        /// </summary>
        public static IEnumerable<Tuple<Oid, string>> GetStringAltNames([NotNull] this AlternativeNames altNames) {
            // The RFC 822 name is reported under the email-address DN attribute, and only when it
            // is not empty.
            if(altNames.Rfc822Name != null && !string.IsNullOrEmpty(altNames.Rfc822Name.Name)) {
                yield return new Tuple<Oid, string>(KnownDnAttributes.EmailAddress, altNames.Rfc822Name.Name);
            }

            // Only string other-names are returned. Other kinds of other-name are skipped.
            foreach(StringOGN ogn in altNames.OtherNames.OfType<StringOGN>()) {
                yield return new Tuple<Oid, string>(ogn.Oid, ogn.Name);
            }
        }
    }
}
