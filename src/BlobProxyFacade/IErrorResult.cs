namespace Tekla.DataSharing.BlobProxyFacade
{
    /// <summary>
    /// Interface for all error result which contains error identificator (<see cref="IBaseObject" />), error code and error message.
    /// </summary>
    public interface IErrorResult : IBaseObject
    {
        /// <summary>
        /// Error code number that can be defined separately for various query types.
        /// </summary>
        int ErrorCode { get; set; }
        /// <summary>
        /// Text that contains error description.
        /// </summary>
        string ErrorMessage { get; set; }
    }
}
