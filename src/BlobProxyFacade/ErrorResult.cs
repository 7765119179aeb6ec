namespace Tekla.DataSharing.BlobProxyFacade
{
    using System;

    /// <summary>
    /// Error class contains information about an error in a Blob Proxy Query result. 
    /// </summary>
    public class ErrorResult : BaseObject, IErrorResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorResult" /> class.
        /// </summary>
        public ErrorResult()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorResult" /> class.
        /// </summary>
        /// <param name="id">Id of the error result.</param>
        public ErrorResult(Guid id)
            : base(id)
        {
        }

        /// <summary>
        /// Gets or sets error code.
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets error message.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
