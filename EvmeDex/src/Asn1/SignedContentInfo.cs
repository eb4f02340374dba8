namespace EvmeDex.Asn1
{
    using Org.BouncyCastle.Asn1;

    /// <summary>
    /// Подписанное содержимое в форме X.509 SIGNED:
    /// SEQUENCE { toBeSigned, AlgorithmIdentifier, BIT STRING }
    /// (так устроены сертификат и запрос PKCS#10).
    /// </summary>
    public class SignedContentInfo
    {
        private readonly Asn1Sequence raw_;

        /// <summary>
        /// Собирает структуру из DER-кодировки подписанных данных, алгоритма и значения подписи.
        /// </summary>
        public SignedContentInfo(byte[] content, Algorithm signatureAlgorithm, BitString signature)
        {
            raw_ = new DerSequence(Asn1Object.FromByteArray(content), signatureAlgorithm.Raw, signature.Raw);
        }

        /// <summary>
        /// Разбирает DER-кодировку подписанной структуры (например, сертификата или запроса).
        /// </summary>
        public SignedContentInfo(byte[] derEncoding)
        {
            raw_ = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(derEncoding));
        }

        /// <summary>
        /// DER-кодировка подписанных данных (toBeSigned).
        /// </summary>
        public byte[] Content
        {
            get { return raw_[0].GetDerEncoded(); }
        }

        /// <summary>
        /// Значение подписи.
        /// </summary>
        public BitString Signature
        {
            get { return new BitString(DerBitString.GetInstance(raw_[2])); }
        }

        /// <summary>
        /// DER-кодировка всей структуры.
        /// </summary>
        public byte[] DerEncoding
        {
            get { return raw_.GetDerEncoded(); }
        }
    }
}
