namespace Tekla.DataSharing.BlobProxyFacade
{
    /// <summary>
    /// WCF endpoint query result.
    /// </summary>
    public class WcfEndpointQueryResult : QueryResult, IWcfEndpointQueryResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WcfEndpointQueryResult" /> class.
        /// </summary>
        public WcfEndpointQueryResult()
        {
        }

        /// <summary>
        /// Gets or sets the endpoint address.
        /// </summary>
        /// <value>
        /// The WCF endpoint address.
        /// </value>
        public string EndpointAddress { get; set; }

        /// <summary>
        /// Gets or sets the binding.
        /// </summary>
        /// <value>
        /// The binding name.
        /// </value>
        public string Binding { get; set; }
    }
}
