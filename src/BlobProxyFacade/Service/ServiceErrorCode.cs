namespace Tekla.DataSharing.BlobProxyFacade
{
    /// <summary>
    /// Enumerator containing error codes for the BlobProxyService - like a unified storage service.
    /// </summary>
    public enum ServiceErrorCode
    {
        /// <summary>
        /// Service operation has succeeded.
        /// </summary>
        Ok,
        /// <summary>
        /// Service operation failed.
        /// </summary>
        OperationFailed,
        /// <summary>
        /// Operation failed because the target did not exist.
        /// </summary>
        ObjectNotExists,
        /// <summary>
        /// Operation failed because the version numbers between client and service did not match.
        /// </summary>
        ClientVersionCheckFailed
    }
}
