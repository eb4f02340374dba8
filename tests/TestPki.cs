/*
 * Builds GOST R 34.10-2001 key pairs, self-signed certificates, PKCS#10 requests and otherName
 * entries with BouncyCastle for use in tests. All signing goes through GostSignature, which pairs
 * the GOST R 34.11 hash with the GOST elliptic-curve signature.
 */
namespace EvmeDex.Tests
{
    using System;
    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Asn1.CryptoPro;
    using Org.BouncyCastle.Asn1.X509;
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Crypto.Generators;
    using Org.BouncyCastle.Crypto.Operators;
    using Org.BouncyCastle.Crypto.Parameters;
    using Org.BouncyCastle.Math;
    using Org.BouncyCastle.Pkcs;
    using Org.BouncyCastle.Security;
    using Org.BouncyCastle.X509;

    /// <summary>Test certificates and requests with GOST R 34.10-2001 keys, made with BouncyCastle.</summary>
    static class TestPki
    {
        public const string GostSignature = "GOST3411withECGOST3410";

        public static AsymmetricCipherKeyPair NewGostKeyPair()
        {
            var gen = new ECKeyPairGenerator("ECGOST3410");
            // Generates elliptic-curve keys on the CryptoPro A parameter set from a new
            // SecureRandom.
            gen.Init(new ECKeyGenerationParameters(CryptoProObjectIdentifiers.GostR3410x2001CryptoProA, new SecureRandom()));
            return gen.GenerateKeyPair();
        }

        public static X509Certificate NewCertificate(AsymmetricCipherKeyPair keys, string subject, params GeneralName[] altNames)
        {
            var gen = new X509V3CertificateGenerator();
            // Issuer and subject are the same name and the certificate is signed with
            // keys.Private, so it is self-signed. The serial is the current UTC tick count.
            gen.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            gen.SetIssuerDN(new X509Name(subject));
            gen.SetSubjectDN(new X509Name(subject));
            // Valid from one day ago until one year from now.
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            gen.SetNotAfter(DateTime.UtcNow.AddYears(1));
            gen.SetPublicKey(keys.Public);
            // Adds a non-critical subject key identifier with a fixed 20-byte value.
            gen.AddExtension(X509Extensions.SubjectKeyIdentifier, false,
                new SubjectKeyIdentifier(new byte[20]));
            // The subject alternative name extension is added only when at least one name is
            // given.
            if (altNames.Length > 0)
                gen.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(altNames));
            return gen.Generate(new Asn1SignatureFactory(GostSignature, keys.Private));
        }

        public static byte[] NewRequest(AsymmetricCipherKeyPair keys, string subject)
        {
            // The request carries no attributes (null) and is returned DER-encoded.
            return new Pkcs10CertificationRequest(GostSignature, new X509Name(subject), keys.Public, null, keys.Private).GetEncoded();
        }

        public static GeneralName OtherName(string oid, string value)
        {
            // An otherName is a sequence of the type OID and the value under an explicit [0] tag,
            // here a UTF8String.
            return new GeneralName(GeneralName.OtherName,
                new DerSequence(new DerObjectIdentifier(oid), new DerTaggedObject(true, 0, new DerUtf8String(value))));
        }
    }
}
