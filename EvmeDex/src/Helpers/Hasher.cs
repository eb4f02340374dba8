namespace EvmeDex.Helpers
{
    using Org.BouncyCastle.Security;

    /// <summary>
    /// Вычисление хеша управляемыми средствами (BouncyCastle), без криптопровайдера.
    /// </summary>
    public static class Hasher
    {
        /// <summary>
        /// Вычисляет хеш данных по алгоритму с заданным OID.
        /// </summary>
        /// <remarks>
        /// ГОСТ Р 34.11-94 считается с параметрами КриптоПро (Gost3411Digest по умолчанию),
        /// как в ГОСТ-криптопровайдере; хеш возвращается в том порядке байт, в каком его
        /// кладут в CMS (messageDigest) и в ESS.
        /// </remarks>
        /// <param name="data">Хешируемые данные.</param>
        /// <param name="hashAlgorithm">OID алгоритма хеширования, например <see cref="KnownCryptoAlgorithms.Sha1Hash"/>.</param>
        /// <returns>Значение хеша.</returns>
        public static byte[] ComputeHash(byte[] data, Oid hashAlgorithm)
        {
            // DigestUtilities gives Sha1Digest for 1.3.14.3.2.26 and new Gost3411Digest() (S-box
            // "D-A", the CryptoPro hash parameter set) for 1.2.643.2.2.9; an unknown OID throws
            // SecurityUtilityException.
            return DigestUtilities.DoFinal(DigestUtilities.GetDigest(hashAlgorithm.Raw), data);
        }
    }
}
