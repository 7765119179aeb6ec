using Tekla.DataSharing.BlobProxyFacade;

namespace Tekla.DataSharing.BlobProxyFacade
{
    /// <summary>
    /// Enumerator containing error codes for the BlobProxyService messages.
    /// </summary>
    public enum BlobProxyErrorCode
    {
        /// <summary>
        /// BlobProxy operation has succeeded.
        /// </summary>
        Ok = 0,
        /// <summary>
        /// BlobProxy operation failed.
        /// </summary>
        ProxyOperationFailed = 400,
        /// <summary>
        /// BlobProxy operation failed due to connection timeout.
        /// </summary>
        ProxyConnectionTimeout = 401,
        /// <summary>
        /// BlobProxy operation failed due to mismatch in client and service version numbers.
        /// </summary>
        ClientVersionCheckFailed = 403,
        /// <summary>
        /// BlobProxy operation failed due to insufficient disk space.
        /// </summary>
        InsufficientProxyDiskSpace = 404
    }
}
