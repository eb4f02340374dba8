/*
 * Declares how a signed CMS message is made from content and a signer certificate. One method also
 * takes a content-type OID and the other does not. Both take a flag that says whether the local
 * machine store is used.
 */
using System.Security.Cryptography.X509Certificates;
using EvmeDex.Asn1;

namespace EvmeDex.Helpers
{
    public interface ICmsForge
    {
        [NotNull]
        CmsMessage SignArbitaryContent([NotNull] byte[] content, [NotNull] Certificate signerCertificate, bool useLocalMachineStore);

        [NotNull]
        CmsMessage SignTypifiedContent([NotNull] byte[] content, [NotNull] Oid contentType, [NotNull] Certificate signerCertificate, bool useLocalMachineStore);
    }
}
