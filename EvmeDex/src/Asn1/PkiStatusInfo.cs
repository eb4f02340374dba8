/*
 * Wraps a BouncyCastle CMP status record, taken as is or parsed from DER bytes, and exposes its
 * status code, free text and failure bits as this library's types. Every getter reads the wrapped
 * object on each call, so nothing is cached.
 */
using System.Text;
using JetBrains.Annotations;
using Org.BouncyCastle.Asn1;

namespace EvmeDex.Asn1
{
    public class PkiStatusInfo
    {
        internal PkiStatusInfo([NotNull] Org.BouncyCastle.Asn1.Cmp.PkiStatusInfo pkiStatusInfo)
        {
            Raw = pkiStatusInfo;
        }

        public PkiStatusInfo([NotNull] byte[] derEncodedPkiStatusInfo)
        {
            Raw = Org.BouncyCastle.Asn1.Cmp.PkiStatusInfo.GetInstance(Asn1Object.FromByteArray(derEncodedPkiStatusInfo));
        }

        internal Org.BouncyCastle.Asn1.Cmp.PkiStatusInfo Raw { get; private set; }

        public byte[] DerEncoding { get { return Raw.GetDerEncoded(); } }

        public PkiStatus Status { get { return (PkiStatus)Raw.Status.IntValue; } }

        public string StatusText
        {
            get
            {
                var sb = new StringBuilder();
                // The null check sits in the loop condition, so a record without free text yields
                // an empty string; each entry is followed by a line break.
                for (var i = 0; Raw.StatusString != null && i < Raw.StatusString.Count; ++i)
                    sb.AppendLine(Raw.StatusString[i].GetString());
                return sb.ToString();
            }
        }

        /// <summary>
        /// A missing failure field maps to PkiFailureInfo.None; otherwise the bit string's integer
        /// value is cast directly.
        /// </summary>
        public PkiFailureInfo FailureInfo { get { return Raw.FailInfo == null ? PkiFailureInfo.None : (PkiFailureInfo)Raw.FailInfo.IntValue; } }
    }
}
