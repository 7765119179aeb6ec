/*
 * Defines the exception for blob proxy failures, which carries an error code along with the
 * message and any inner exception.
 */
using System;

namespace Tekla.DataSharing.BlobProxyFacade
{
    public class BlobProxyException : Exception
    {
        public BlobProxyException()
        {
            // Without an explicit code, ProxyOperationFailed is used; the message-only constructor
            // does the same.
            ErrorCode = BlobProxyErrorCode.ProxyOperationFailed;
        }

        public BlobProxyException(string message)
            : base(message)
        {
            ErrorCode = BlobProxyErrorCode.ProxyOperationFailed;
        }

        public BlobProxyException(string message, BlobProxyErrorCode errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public BlobProxyException(string message, BlobProxyErrorCode errorCode, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public BlobProxyErrorCode ErrorCode { get; set; }
    }
}
