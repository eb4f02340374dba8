/*
 * Wraps a SubjectPublicKeyInfo. The public constructor assembles one as a DER SEQUENCE of
 * algorithm and bit string, and each getter builds a fresh wrapper from the stored structure on
 * every call.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex.Asn1
{




    public class PublicKey
    {
        internal SubjectPublicKeyInfo Raw
        { get; private set; }

        internal PublicKey(SubjectPublicKeyInfo bcPublicKeyInfo)
        {
            Raw = bcPublicKeyInfo;
        }

        public PublicKey(Algorithm publicKeyAlgorithm, BitString publicKeyValue)
        {
            var der = new DerSequence(publicKeyAlgorithm.Raw, publicKeyValue.Raw);
            Raw = SubjectPublicKeyInfo.GetInstance(der);
        }

        public Algorithm Algorithm =>
            new Algorithm(Raw.AlgorithmID);

        public BitString Value => new BitString(Raw.PublicKeyData);

    }
}
