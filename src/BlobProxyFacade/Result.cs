namespace Tekla.DataSharing.BlobProxyFacade
{
    /// <summary>
    /// Result class holds Blob Proxy results.
    /// </summary>
    public class Result : BaseObject, IResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Result" /> class.
        /// </summary>
        public Result()
        {
            // A new result starts as a success with an empty, non-null message; ErrorCode keeps
            // the enum's default value until it is assigned.
            this.Success = true;
            this.ErrorMessage = string.Empty;
        }

        /// <summary>
        /// Gets or sets a value indicating whether query was success or not.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets error message of the result.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets error code.
        /// </summary>
        public ResultErrorCode ErrorCode { get; set; }
    }
}
