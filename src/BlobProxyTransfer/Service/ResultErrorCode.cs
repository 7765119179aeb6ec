namespace Tekla.DataSharing.BlobProxyTransfer
{
    /// <summary>
    /// Enumerator containing error codes for the BlobProxyService messages.
    /// </summary>
    public enum ResultErrorCode
    {
        /// <summary>
        /// Operation has succeeded.
        /// </summary>
        Ok,
        /// <summary>
        /// Operation failed.
        /// </summary>
        OperationFailed,
        /// <summary>
        /// Operation failed due to lack of free disk space.
        /// </summary>
        InsufficientProxyDiskSpace = 3
    }
}
