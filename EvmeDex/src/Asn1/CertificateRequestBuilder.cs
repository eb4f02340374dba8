namespace EvmeDex.Asn1
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Asn1.Pkcs;
    using Org.BouncyCastle.Asn1.X509;

    /// <summary>
    /// Сборка запроса на сертификат PKCS#10 по частям: данные запроса (субъект и расширения),
    /// CertificationRequestInfo с открытым ключом и, после подписи, сам запрос.
    /// </summary>
    public static class CertificateRequestBuilder
    {
        /// <summary>
        /// Период использования закрытого ключа, id-ce-privateKeyUsagePeriod (RFC 3280, 4.2.1.4).
        /// </summary>
        private static readonly Oid PrivateKeyUsagePeriodOid = new Oid("2.5.29.16");

        /// <summary>
        /// Собирает данные запроса: субъект и расширения, построенные из назначений ключа (EKU),
        /// альтернативных имён и политик сертификата. Пустые наборы расширений не порождают.
        /// </summary>
        public static RawCertificateRequestData AssembleRawCertificateRequestData(DistinguishedName dn,
            AlternativeNames altNames, IEnumerable<Oid> ekus, IEnumerable<Oid> certPolicies, ExtensionsControlFlags flags)
        {
            return AssembleRawCertificateRequestData(dn, altNames, ekus, certPolicies, 0);
        }

        /// <summary>
        /// То же, что и с флагами NoFlag; при certValidityMonthsCount больше 0 добавляется расширение
        /// PrivateKeyUsagePeriod с периодом от текущего момента (UTC) на указанное число месяцев.
        /// </summary>
        public static RawCertificateRequestData AssembleRawCertificateRequestData(DistinguishedName dn,
            AlternativeNames altNames, IEnumerable<Oid> ekus, IEnumerable<Oid> certPolicies, int certValidityMonthsCount)
        {
            var extensions = new List<CertificateExtension>();

            var ekuOids = ekus.Select(eku => (Asn1Encodable) eku.Raw).ToArray();
            if (ekuOids.Length > 0)
            {
                extensions.Add(new ExtendedKeyUsageCE(new DerSequence(ekuOids)));
            }

            var generalNames = altNames.ToGeneralNames();
            if (generalNames.Count > 0)
            {
                extensions.Add(new SubjectAlternativeNamesCE(generalNames));
            }

            var policies = certPolicies.Select(policy => new PolicyInformation(policy.Raw)).ToArray();
            if (policies.Length > 0)
            {
                extensions.Add(new CertificatePoliciesCE(policies));
            }

            if (certValidityMonthsCount > 0)
            {
                var notBefore = DateTime.UtcNow;
                var period = new DerSequence(
                    new DerTaggedObject(false, 0, new DerGeneralizedTime(notBefore)),
                    new DerTaggedObject(false, 1, new DerGeneralizedTime(notBefore.AddMonths(certValidityMonthsCount))));
                extensions.Add(new CertificateExtension(PrivateKeyUsagePeriodOid, new X509Extension(false, new DerOctetString(period))));
            }

            return new RawCertificateRequestData(dn, extensions);
        }

        /// <summary>
        /// Возвращает DER-кодировку CertificationRequestInfo (версия 0): субъект из данных запроса,
        /// открытый ключ и единственный атрибут - extensionRequest с расширениями из данных запроса.
        /// Эти байты подписываются закрытым ключом.
        /// </summary>
        public static byte[] AssembleCertificateRequestInfo(RawCertificateRequestData rawCertificateRequestData, PublicKey publicKey)
        {
            var extensionsAttribute = new CertificateExtensionsRA(rawCertificateRequestData.RawCertificateExtensions);
            var requestInfo = new CertificationRequestInfo(rawCertificateRequestData.RawSubjectName, publicKey.Raw,
                new DerSet(extensionsAttribute.Raw));
            return requestInfo.GetDerEncoded();
        }

        /// <summary>
        /// Собирает запрос PKCS#10 из DER-кодировки CertificationRequestInfo, алгоритма подписи
        /// и значения подписи (в порядке байтов, который возвращает SignatureFacilities.CreateSignature).
        /// </summary>
        public static CertificateRequest AssembleCertificateRequest(byte[] requestInfoDer, Algorithm signatureAlgorithm, byte[] signatureValue)
        {
            var requestInfo = CertificationRequestInfo.GetInstance(Asn1Object.FromByteArray(requestInfoDer));
            return new CertificateRequest(new CertificationRequest(requestInfo, signatureAlgorithm.Raw,
                new BitString(signatureValue).Raw));
        }
    }
}
