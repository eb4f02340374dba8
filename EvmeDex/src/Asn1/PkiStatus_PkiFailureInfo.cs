namespace EvmeDex.Asn1
{
    /// <summary>
    /// Status values for a time-stamp response.
    /// </summary>
    public enum PkiStatus
    {
        Granted = 0,
        GrantedWithModifications = 1,
        Rejected = 2,
        Waiting = 3,
        RevocationWarning = 4,
        RevocationNotification = 5
    }

    /// <summary>
    /// Values are bit positions, not masks; None is -1 for no failure.
    /// </summary>
    public enum PkiFailureInfo
    {
        None = -1,
        /// <summary>
        /// unrecognized or unsupported algorithm
        /// </summary>
        BadAlgorithm = 0,
        /// <summary>
        /// transaction not permitted or supported
        /// </summary>
        BadRequest = 2,
        /// <summary>
        /// the data submitted has the wrong format
        /// </summary>
        BadDataFormat = 5,
        /// <summary>
        /// the TSA’s time source is not available
        /// </summary>
        TimeNotAvailable = 14,
        /// <summary>
        /// the requested TSA policy is not supported by the TSA
        /// </summary>
        UnacceptedPolicy = 15,
        /// <summary>
        /// the requested extension is not supported by the TSA
        /// </summary>
        UnacceptedExtension = 16,
        /// <summary>
        /// the additional information requested could not be under-
        /// stood or is not available
        /// </summary>
        AdditionalInfoNotAvailable = 17,
        /// <summary>
        /// the request cannot be handled due to system failure
        /// </summary>
        SystemFailure = 25,
    }
}
