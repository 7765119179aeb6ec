namespace Tekla.DataSharing.BlobProxyFacade
{
    /// <summary>
    /// Endpoint query result class.
    /// </summary>
    public class EndpointResult : Result, IEndpointResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EndpointResult" /> class.
        /// </summary>
        public EndpointResult()
        {
        }

        /// <summary>
        /// Gets or sets the endpoint address.
        /// </summary>
        public string EndpointAddress { get; set; }

        /// <summary>
        /// Gets or sets the service version.
        /// </summary>
        public string ServiceVersion { get; set; }
    }
}
