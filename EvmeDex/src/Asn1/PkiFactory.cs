/*
 * Parses certificates, certificate requests and raw request data from text, bytes or streams. The
 * string and byte overloads only wrap their input, so every path reaches GetDerData, which treats
 * input starting with 0x30 as DER and anything else as Base64. Any failure while building a result
 * is rethrown as ArgumentException, with the cause kept as the inner exception. A certificate
 * request may also arrive inside a CMS SignedData envelope, which is unwrapped before parsing.
 */
using System;
using System.IO;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using EvmeDex.Helpers;

namespace EvmeDex.Asn1
{
    public static class PkiFactory
    {

        public static Certificate CreateCertificate([NotNull] string base64Data)
        {
            // The text's ASCII bytes go to the byte overload, and GetDerData then decides from the
            // first byte whether they are DER or Base64.
            return CreateCertificate(Encoding.ASCII.GetBytes(base64Data));
        }

        public static Certificate CreateCertificate([NotNull] byte[] binaryData)
        {
            return CreateCertificate(new MemoryStream(binaryData));
        }

        public static Certificate CreateCertificate([NotNull] Stream encodedData)
        {
            try
            {
                return new Certificate(X509CertificateStructure.GetInstance(DecodeAsn1(encodedData)));
            }
            catch (Exception e)
            {
                // This also rewraps the ArgumentExceptions from GetDerData and DecodeAsn1, so
                // callers get one outer ArgumentException whose inner exception holds the cause.
                throw new ArgumentException("Входной поток содержит некорректные данные сертификата.", e);
            }
        }

        public static CertificateRequest CreateCertificateRequest([NotNull] string base64Data)
        {
            return CreateCertificateRequest(Encoding.ASCII.GetBytes(base64Data));
        }

        public static CertificateRequest CreateCertificateRequest([NotNull] byte[] binaryData)
        {
            return CreateCertificateRequest(new MemoryStream(binaryData));
        }

        public static CertificateRequest CreateCertificateRequest([NotNull] Stream encodedData)
        {
            try
            {
                var asn = DecodeAsn1(encodedData);
                // A two-element sequence whose first element equals the SignedData content-type
                // OID counts as a CMS envelope; anything else is parsed directly as a
                // CertificationRequest.
                if (asn is Asn1Sequence sequence && sequence.Count == 2 &&
                    sequence[0].Equals(KnownCmsContentTypes.SignedData.Raw))
                {
                    // это контейнер CMS на запрос сертификата (Asn1Sequence=(1.2.840.113549.1.7.2, [0] Asn1TaggedObject))
                    var signedData = Org.BouncyCastle.Asn1.Cms.SignedData.GetInstance(Asn1Sequence.GetInstance((Asn1TaggedObject)sequence[1], true));
                    var contenData = new SignedData(signedData).EncapsulatedContentData;
                    // With no encapsulated content, asn stays the envelope itself and is passed on
                    // unchanged.
                    if (contenData != null)
                    {
                        // Content whose first byte is not 0x30, the DER SEQUENCE tag, is taken as
                        // Base64 text and decoded first.
                        if (contenData[0] != 0x30)
                            contenData = Base64.Decode(contenData);
                        asn = Asn1Object.FromByteArray(contenData);
                    }
                }

                return new CertificateRequest(CertificationRequest.GetInstance(asn));
            }
            catch (Exception e)
            {
                throw new ArgumentException("Входной поток содержит некорректные данные запроса на сертификат.", e);
            }
        }

        public static RawCertificateRequestData CreateRawCertificateRequestData([NotNull] string base64Data)
        {
            return CreateRawCertificateRequestData(Encoding.ASCII.GetBytes(base64Data));
        }

        public static RawCertificateRequestData CreateRawCertificateRequestData([NotNull] byte[] binaryData)
        {
            return CreateRawCertificateRequestData(new MemoryStream(binaryData));
        }

        public static RawCertificateRequestData CreateRawCertificateRequestData([NotNull] Stream encodedData)
        {
            try
            {
                // The DER bytes are handed over without ASN.1 parsing here.
                return new RawCertificateRequestData(GetDerData(encodedData));
            }
            catch (Exception e)
            {
                throw new ArgumentException("Входной поток содержит некорректные данные запроса на сертификат.", e);
            }
        }

        static Asn1Object DecodeAsn1([NotNull] Stream encodedData)
        {
            // Exceptions from GetDerData pass through unchanged; only the parse below gets the
            // decode message.
            var data = GetDerData(encodedData);
            try
            {
                return Asn1Object.FromByteArray(data);
            }
            catch (Exception e)
            {
                throw new ArgumentException("Не удалось декодировать ASN.1-поток.", e);
            }
        }

        static byte[] GetDerData([NotNull] Stream encodedData)
        {
            if (encodedData == null)
                throw new ArgumentNullException(nameof(encodedData), "Входной поток не инициализирован.");
            
            // One byte is read to pick the format, and the stream is then rewound, so it must
            // support Seek; -1 means nothing could be read.
            var b1 = encodedData.ReadByte();
            if (b1 == -1)
                throw new ArgumentException("Входной поток пуст.");

            // This rewinds to the very start of the stream, not to the position it had before the
            // read.
            encodedData.Seek(0, SeekOrigin.Begin);
            byte[] data;
            // 0x30 is the DER SEQUENCE tag that starts both certificates and requests.
            if (b1 == 0x30)
            {
                // The buffer is sized from the stream's total length, so the stream must report
                // Length.
                data = new byte[encodedData.Length];
                encodedData.Read(data, 0, data.Length);
            }
            else
            {
                // Any other first byte sends the whole stream to the Base64 decoder.
                data = Base64.Decode(encodedData);
            }
            return data;
        }
    }
}
