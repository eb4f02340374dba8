namespace EvmeDex.PInvoke.CryptoApi {
    /// <summary>
    /// typedef enum {
    ///     none            = 0,
    ///     machineKeyset   = CRYPT_MACHINE_KEYSET
    /// } MsKeysetType;
    /// 
    /// http://msdn.microsoft.com/en-us/library/aa375922(v=VS.85).aspx
    /// </summary>
    public enum KeysetType {
        /// <summary>
        /// These are flag values, not ordinals: LocalMachine is the machine-keyset bit and
        /// CurrentUser is the absence of it.
        /// </summary>
        CurrentUser  = 0x0000,
        LocalMachine = 0x0020
    }
}
