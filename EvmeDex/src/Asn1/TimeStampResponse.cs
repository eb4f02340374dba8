/*
 * Wraps an RFC 3161 time-stamp response, taken as is or parsed from DER bytes, and exposes its
 * status and token as wrappers built anew on every access.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Tsp;

namespace EvmeDex.Asn1
{
    public class TimeStampResponse
    {
        internal TimeStampResponse(TimeStampResp timeStampResponse)
        {
            Raw = timeStampResponse;
        }

        public TimeStampResponse(byte[] derEncodedTimeStampResponse)
        {
            Raw = TimeStampResp.GetInstance(Asn1Object.FromByteArray(derEncodedTimeStampResponse));
        }

        internal TimeStampResp Raw { get; private set; }

        public byte[] DerEncoding { get { return Raw.GetDerEncoded(); } }

        public PkiStatusInfo StatusInfo { get { return new PkiStatusInfo(Raw.Status); } }

        /// <summary>
        /// The token is re-encoded to bytes and parsed again.
        /// </summary>
        public TimeStampToken TimeStampToken { get { return new TimeStampToken(Raw.TimeStampToken.GetEncoded()); } }
    }
}
