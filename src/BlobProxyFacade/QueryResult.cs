namespace Tekla.DataSharing.BlobProxyFacade
{
    using Tekla.Technology.Messaging;

    /// <summary>
    /// Base class for all Blob Proxy Query results.
    /// </summary>
    public abstract class QueryResult : Message, IQueryResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QueryResult" /> class.
        /// </summary>
        protected QueryResult()
        {
            // A new result counts as successful by default. Code that reports a failure must set
            // Success to false itself. ErrorResult stays null unless it is assigned.
            this.Success = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether query was success (true) or not (false).
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets error result.
        /// </summary>
        public ErrorResult ErrorResult { get; set; }

        /// <summary>
        /// Gets or sets the service version.
        /// </summary>
        public string ServiceVersion { get; set; }

        /// <summary>
        /// Gets or sets the service instance number.
        /// </summary>
        public int ServiceInstanceNumber { get; set; }

        /// <summary>
        /// Gets or sets the additional info.
        /// </summary>
        public string AdditionalInfo { get; set; }
    }
}
