namespace EvmeDex.PInvoke.CryptoApi {
    /// <summary>
    /// typedef enum KeySpecType {
    ///     AT_KEYEXCHANGE = 1,
    ///     AT_SIGNATURE   = 2
    /// } KEYSPEC, * PKEYSPEC;
    /// 
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa381420(v=vs.85).aspx
    /// </summary>
    public enum KeySpecType {

        /// <summary>
        /// Values must match the native key-spec codes exactly, since they cross into unmanaged
        /// calls as integers.
        /// </summary>
        KeyExchange = 1,
        Signature   = 2
    }
}
