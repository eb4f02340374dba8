/*
 * Wraps an RFC 3161 time-stamp request, taken as is or parsed from DER bytes. The getters expose
 * the message imprint, the optional policy and the optional nonce, building fresh wrapper objects
 * on each call.
 */
using JetBrains.Annotations;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Tsp;

namespace EvmeDex.Asn1
{
    /// <summary>
    /// https://www.ietf.org/rfc/rfc3161.txt
    /// </summary>
    public class TimeStampRequest
    {
        internal TimeStampRequest([NotNull] Org.BouncyCastle.Asn1.Tsp.TimeStampReq timeStampRequest)
        {
            Raw = timeStampRequest;
        }

        public TimeStampRequest([NotNull] byte[] derEncodedTimeStampRequest)
        {
            Raw = Org.BouncyCastle.Asn1.Tsp.TimeStampReq.GetInstance(Asn1Object.FromByteArray(derEncodedTimeStampRequest));
        }

        [NotNull]
        internal Org.BouncyCastle.Asn1.Tsp.TimeStampReq Raw { get; private set; }

        [NotNull]
        public byte[] DerEncoding { get { return Raw.GetDerEncoded(); } }

        [NotNull]
        public MessageImprint MessageImprint { get { return new MessageImprint(Raw.MessageImprint); } }

        /// <summary>
        /// Null when the request names no policy.
        /// </summary>
        [CanBeNull]
        public Oid PolicyId { get { return Raw.ReqPolicy != null ? new Oid(Raw.ReqPolicy) : null; } }

        /// <summary>
        /// Null when no nonce is present; otherwise the signed big-endian form of the integer, so a
        /// value with its top bit set gains a leading zero byte.
        /// </summary>
        [CanBeNull]
        public byte[] Nonce { get { return Raw.Nonce != null ? Raw.Nonce.Value.ToByteArray() : null; } }
    }
}
