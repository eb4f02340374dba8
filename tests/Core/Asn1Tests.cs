/*
 * Round-trip tests for the ASN.1 and crypto layer: test keys, certificates and requests are made
 * with BouncyCastle through TestPki, then parsed by PkiFactory and checked through the library's
 * own readers, comparers, hashers and CMS builders. Each test builds its own key pair, so the
 * tests share no state beyond the Subject constant.
 */
namespace EvmeDex.Tests.Core
{
    using System.Linq;
    using System.Text;
    using EvmeDex.Asn1;
    using EvmeDex.Helpers;
    using Org.BouncyCastle.Security;
    using Xunit;
    using BcGeneralName = Org.BouncyCastle.Asn1.X509.GeneralName;

    public class Asn1Tests
    {
        /// <summary>
        /// Shared subject whose CN and O values are read back by the tests below, so changing it
        /// means changing those expected strings too.
        /// </summary>
        const string Subject = "CN=Иванов Иван,O=ООО Ромашка,C=RU";

        [Fact]
        public void CertificateIsParsedFromDerBase64AndPem()
        {
            var keys = TestPki.NewGostKeyPair();
            var bc = TestPki.NewCertificate(keys, Subject, new BcGeneralName(BcGeneralName.Rfc822Name, "ivanov@example.ru"));
            var der = bc.GetEncoded();
            var base64 = System.Convert.ToBase64String(der);
            var pem = "-----BEGIN CERTIFICATE-----\r\n" + base64 + "\r\n-----END CERTIFICATE-----\r\n";

            // The same certificate is parsed from raw DER, from Base64 text and from PEM bytes;
            // every form must yield identical DER, so any input normalisation has to strip the PEM
            // armour and line breaks.
            foreach (var cert in new[] { PkiFactory.CreateCertificate(der), PkiFactory.CreateCertificate(base64), PkiFactory.CreateCertificate(Encoding.ASCII.GetBytes(pem)) })
            {
                Assert.Equal(der, cert.DerEncoding);
                Assert.Equal("Иванов Иван", cert.Subject.Dn[KnownDnAttributes.CommonName]);
                Assert.Equal(KnownCryptoAlgorithms.GostR3410x2001PublicKey, cert.PublicKey.Algorithm.Oid);
                // The certificate is self-issued by TestPki with the same key, so its own public
                // key must verify its signature.
                Assert.True(Signaturer.VerifySignature(cert, cert.PublicKey));
            }
            // Bytes that do not form a certificate must be rejected with ArgumentException rather
            // than a parser-specific exception.
            Assert.Throws<System.ArgumentException>(() => PkiFactory.CreateCertificate(new byte[] { 0x30, 0x03, 0x02, 0x01, 0x01 }));
        }

        [Fact]
        public void RequestIsParsedAndItsSignatureChecked()
        {
            var der = TestPki.NewRequest(TestPki.NewGostKeyPair(), Subject);
            var request = PkiFactory.CreateCertificateRequest(System.Convert.ToBase64String(der));
            Assert.Equal("ООО Ромашка", request.Subject.Dn[KnownDnAttributes.Organization]);
            Assert.True(Signaturer.VerifySignature(request));

            // Flipping a byte near the end of the DER still leaves a parsable request, but that
            // region holds the signature, so verification must now fail.
            der[der.Length - 5] ^= 0xFF;
            Assert.False(Signaturer.VerifySignature(PkiFactory.CreateCertificateRequest(der)));
        }

        [Fact]
        public void DistinguishedNamesAreBuiltAndCompared()
        {
            var builder = new DistinguishedNameBuilder();
            builder.AppendOrReplace(KnownDnAttributes.CommonName, "Иванов Иван");
            builder.AppendOrReplace(KnownDnAttributes.Organization, "ООО Ромашка");
            var dn = builder.ToDistinguishedName();
            // The builder is reused after the first snapshot: CN is replaced and INN appended, so
            // other has a different CN, the same O and an INN that dn lacks.
            builder.AppendOrReplace(KnownDnAttributes.CommonName, "Петров Пётр");
            builder.AppendOrReplace(KnownDnAttributes.Inn, "007701234567");
            var other = builder.ToDistinguishedName();

            var diff = DistinguishedName.Compare(dn, other);
            Assert.False(diff.IsEmpty);
            Assert.Equal(new[] { KnownDnAttributes.Organization }, diff.EqualDnAttributes);
            // Attributes present on only one side count as non-matched, and the expected order is
            // CommonName before Inn.
            Assert.Equal(new[] { KnownDnAttributes.CommonName, KnownDnAttributes.Inn }, diff.NonMatchedDnAttributes);
            // A builder seeded from an existing name must reproduce it exactly, giving an empty
            // difference.
            Assert.True(DistinguishedName.Compare(dn, new DistinguishedNameBuilder(dn).ToDistinguishedName()).IsEmpty);

            var keys = TestPki.NewGostKeyPair();
            const string twoUnits = "CN=Иванов Иван,OU=Бухгалтерия,OU=Касса,O=ООО Ромашка,C=RU";
            var twoUnitsDn = PkiFactory.CreateCertificate(TestPki.NewCertificate(keys, twoUnits).GetEncoded()).Subject.Dn;
            Assert.True(DistinguishedName.Compare(twoUnitsDn, PkiFactory.CreateCertificate(TestPki.NewCertificate(keys, twoUnits).GetEncoded()).Subject.Dn).IsEmpty);
            var otherUnitDn = PkiFactory.CreateCertificate(TestPki.NewCertificate(keys, twoUnits.Replace("Касса", "Склад")).GetEncoded()).Subject.Dn;
            // The two names differ only in the second OU value, so the multi-valued OU attribute
            // as a whole is reported as non-matched while the equal attributes are not.
            Assert.Equal(new[] { KnownDnAttributes.OrganizationalUnit }, DistinguishedName.Compare(twoUnitsDn, otherUnitDn).NonMatchedDnAttributes);
        }

        [Fact]
        public void AlternativeNamesAreReadFromCertificateAndCompared()
        {
            var bc = TestPki.NewCertificate(TestPki.NewGostKeyPair(), Subject,
                new BcGeneralName(BcGeneralName.Rfc822Name, "ivanov@example.ru"),
                TestPki.OtherName(KonturExternClientIdOGN.OID.ToString(), "12345"));
            var cert = PkiFactory.CreateCertificate(bc.GetEncoded());
            var san = (SubjectAlternativeNamesCE) cert.Extensions.Find(SubjectAlternativeNamesCE.OID);
            // One RFC 822 name plus one otherName give exactly two general names in the extension.
            Assert.Equal(2, san.GeneralNames.Count);

            var expected = new AlternativeNames { Rfc822Name = new Rfc822GN("ivanov@example.ru") };
            expected.AddOtherName(new KonturExternClientIdOGN("12345"));
            var same = new AlternativeNames { Rfc822Name = new Rfc822GN("ivanov@example.ru") };
            same.AddOtherName(new StringOGN(KonturExternClientIdOGN.OID, "12345"));
            // Equality is by OID and value, not by class: the typed other name and a plain
            // StringOGN with the same OID and text compare equal.
            Assert.True(AlternativeNames.AreEqual(expected, same));
            // The stored typed other name must be castable to StringOGN for its Name to be read.
            Assert.Equal("12345", ((StringOGN) expected.FindOtherName(KonturExternClientIdOGN.OID)).Name);

            same.ClearOtherNames();
            same.AddOtherName(new KonturExternClientIdOGN("54321"));
            // Replacing the other names with the same OID but a different value must make the sets
            // unequal.
            Assert.False(AlternativeNames.AreEqual(expected, same));
        }

        [Fact]
        public void HashesAreComputedWithSha1AndGost()
        {
            var abc = Encoding.ASCII.GetBytes("abc");
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", Hex(Hasher.ComputeHash(abc, KnownCryptoAlgorithms.Sha1Hash)));
            // GOST R 34.11-94 with the CryptoPro parameter set.
            Assert.Equal("B285056DBF18D7392D7677369524DD14747459ED8143997E163B2986F92FD42C",
                Hex(Hasher.ComputeHash(abc, KnownCryptoAlgorithms.GostR3411Hash)));
        }

        [Fact]
        public void ContentIsWrappedInSignedData()
        {
            var keys = TestPki.NewGostKeyPair();
            var cert = PkiFactory.CreateCertificate(TestPki.NewCertificate(keys, Subject).GetEncoded());
            var content = Encoding.UTF8.GetBytes("подписываемые данные");
            var hash = new Algorithm(KnownCryptoAlgorithms.GostR3411Hash);
            var attrs = SignerInfoBuilder.AssembleAuthenticatedAttributes(content, KnownCmsContentTypes.Data, hash, cert);
            var signer = SignerUtilities.GetSigner(TestPki.GostSignature);
            signer.Init(true, keys.Private);
            // The signature covers the DER of the authenticated attributes, not the content
            // itself, as CMS requires when signed attributes are present.
            signer.BlockUpdate(attrs, 0, attrs.Length);
            var signerInfo = SignerInfoBuilder.AssembleSignerInfo(signer.GenerateSignature(), cert, hash,
                new Algorithm(KnownCryptoAlgorithms.GostR3410x2001PublicKey), attrs);

            // The SignedData is encoded and parsed again, so the assertions check the DER round
            // trip rather than the in-memory object.
            var parsed = new SignedData(new SignedData(content, cert, signerInfo).DerEncoding);
            Assert.Equal(KnownCmsContentTypes.Data, parsed.EncapsulatedContentType);
            Assert.Equal(content, parsed.EncapsulatedContentData);
            Assert.Single(parsed.SignerInfos);
            var message = SignedDataAdapter.CreateCmsMessage(parsed);
            Assert.Equal(KnownCmsContentTypes.SignedData, message.ContentType);
        }

        /// <summary>
        /// Upper-case two-digit hex per byte, matching the expected digest strings.
        /// </summary>
        static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }
    }
}
