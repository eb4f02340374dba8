using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex.Asn1
{
    /// <summary>
    /// Объект, содержащий данные сертификата, которые будут подписаны при помощи закрытого ключа, сгенерированного
    /// руТокеном. При помощи приватного ключа подписывается тело данной структуры, включая идентификаторы алгоритмов,
    /// ключ и данные.
    /// </summary>
    /// <remarks>https://msdn.microsoft.com/en-us/library/cc227611.aspx</remarks>
    public class RawCertificateRequestData
    {
        /// <summary>
        /// Создает <see cref="RawCertificateRequestData"/> из объектов <see cref="X509Name"/> и <see cref="X509Extension"/>,
        /// полученных при помощи <see cref="Asn1Object.FromByteArray"/>.
        /// </summary>
        internal RawCertificateRequestData(X509Name subjectName, X509Extensions certificateExtensions)
        {
            RawSubjectName = subjectName;
            RawCertificateExtensions = certificateExtensions;
        }

        /// <summary>
        /// Создает <see cref="RawCertificateRequestData"/> из массива байт, полученного при помощи
        /// <see cref="Asn1Object.FromByteArray"/>.
        /// </summary>
        public RawCertificateRequestData([NotNull] byte[] derEncodedRawCertificateRequestData)
        {
            // The input must be a DER SEQUENCE of exactly two elements, the subject name and then
            // the extensions; the order matters for both decoding and DerEncoding.
            var rawCertificateRequestDataSequence = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(derEncodedRawCertificateRequestData));
            if (rawCertificateRequestDataSequence.Count != 2)
                throw new System.ArgumentException("Передана некорректная структура RawCertificateRequestData.");

            RawSubjectName = X509Name.GetInstance(rawCertificateRequestDataSequence[0]);
            RawCertificateExtensions = X509Extensions.GetInstance(rawCertificateRequestDataSequence[1]);
        }

        /// <summary>
        /// Создает объект <see cref="RawCertificateRequestData"/> при помощи заданного <see cref="DistinguishedName"/>
        /// и заданного набора расширений <see cref="CertificateExtension"/>.
        /// </summary>
        public RawCertificateRequestData([NotNull] DistinguishedName subjectDn, [NotNull] IEnumerable<CertificateExtension> certificateExtensions)
        {
            // The raw X509Name is converted once at construction; SubjectName later wraps it again
            // on each read.
            RawSubjectName = subjectDn.ToRawX509Name();

            var encodedCertificateExtensions = certificateExtensions.Select(ce => ce.Raw).ToArray();
            // The extensions keep the order of the input sequence.
            RawCertificateExtensions = X509Extensions.GetInstance(new DerSequence(encodedCertificateExtensions));
        }

        internal X509Name RawSubjectName { get; private set; }

        /// <summary>
        /// Сырая структура расширений сертификата.
        /// </summary>
        internal X509Extensions RawCertificateExtensions { get; private set; }

        /// <summary>
        /// Субъект сертификата, DistinguishedName, указывается полностью.
        /// </summary>
        public DistinguishedName SubjectName { get { return new DistinguishedName(RawSubjectName); } }

        /// <summary>
        /// Расширения сертификата.
        /// </summary>
        public CertificateExtensions CertificateExtensions { get { return new CertificateExtensions(RawCertificateExtensions); } }

        /// <summary>
        /// Возвращает ASN1-представление данных сертификата (его отличителных данных).
        /// </summary>
        public byte[] DerEncoding
        {
            // The encoding is rebuilt on each call in the fixed order name, then extensions; this
            // body is what the token's key signs.
            get { return new DerSequence(RawSubjectName, RawCertificateExtensions).GetEncoded(); }
        }
    }
}
