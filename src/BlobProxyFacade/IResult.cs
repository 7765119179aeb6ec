using Tekla.DataSharing.BlobProxyFacade;

namespace Tekla.DataSharing.BlobProxyFacade
{
    /// <summary>
    /// Interface to generalize all result data containers for SPD (cloud) result classes.
    /// </summary>
    public interface IResult : IBaseObject
    {
        /// <summary>
        /// Flag to indicate if an operation completed successfully.
        /// </summary>
        bool Success { get; set; }
        /// <summary>
        /// Error message in case of an unsuccessful operation.
        /// </summary>
        string ErrorMessage { get; set; }
        /// <summary>
        /// Result specific error code that explains why an operation failed.
        /// </summary>
        ResultErrorCode ErrorCode { get; set; }
    } 
}
