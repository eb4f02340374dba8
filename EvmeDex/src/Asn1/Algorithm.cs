namespace EvmeDex.Asn1
{
    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Asn1.X509;

    using EvmeDex.Helpers;

    /// <summary>
    /// Идентификатор алгоритма (AlgorithmIdentifier) с необязательными параметрами.
    /// </summary>
    public class Algorithm
    {
        internal AlgorithmIdentifier Raw { get; private set; }

        internal Algorithm(AlgorithmIdentifier bcAlgorithm)
        {
            Raw = bcAlgorithm;
        }

        /// <summary>
        /// Алгоритм без параметров (поле parameters отсутствует).
        /// </summary>
        public Algorithm(Oid oid)
            : this(new AlgorithmIdentifier(oid.Raw))
        {
        }

        /// <summary>
        /// Алгоритм с параметрами в DER-кодировке; null означает отсутствие параметров.
        /// </summary>
        public Algorithm(Oid oid, byte[] paramsDer)
            : this(paramsDer == null
                ? new AlgorithmIdentifier(oid.Raw)
                : new AlgorithmIdentifier(oid.Raw, Asn1Object.FromByteArray(paramsDer)))
        {
        }

        /// <summary>
        /// Идентификатор алгоритма.
        /// </summary>
        public Oid Oid
        {
            get { return Oid.GetInstance(Raw.Algorithm); }
        }

        /// <summary>
        /// DER-кодировка параметров алгоритма или null, если параметров нет.
        /// </summary>
        public byte[] ParamsDerEncoding
        {
            get { return Raw.Parameters == null ? null : Raw.Parameters.GetDerEncoded(); }
        }

        /// <summary>
        /// Параметры алгоритма в шестнадцатеричном виде блоками по 4 символа, например "3012 0607 2A85".
        /// </summary>
        public string Params
        {
            get { return Raw.Parameters == null ? "--нет--" : Hex.Encode(ParamsDerEncoding, 4); }
        }

        public override string ToString()
        {
            return Oid.ToString(true);
        }
    }
}
