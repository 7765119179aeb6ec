// Stand-in for the caching service on the message bus, which can't be had here:
// it answers the facade's GetBlobProxyEndpoint query with the Blob Proxy stand-in's endpoint.
namespace Tekla.DataSharing.BlobProxyStandIn
{
    using System;
    using Tekla.DataSharing.BlobProxyFacade;
    using Tekla.Technology.Messaging;

    /// <summary>
    /// Caching service: registered on the message bus under <see cref="Constants.BlobProxyApplicationId" /> while it lives.
    /// </summary>
    public sealed class CachingService : IDisposable
    {
        private readonly string blobProxyEndpointAddress;

        /// <summary>
        /// Initializes a new instance of the <see cref="CachingService" /> class and registers it on the message bus.
        /// </summary>
        /// <param name="blobProxyEndpointAddress">Endpoint address of the running Blob Proxy service.</param>
        public CachingService(string blobProxyEndpointAddress)
        {
            this.blobProxyEndpointAddress = blobProxyEndpointAddress;
            this.ServiceVersion = typeof(Tekla.DataSharing.BlobProxyTransfer.IBlobProxyService).Assembly.GetName().Version.ToString();
            this.Binding = "net.tcp";
            MessageBus.Register(Constants.BlobProxyApplicationId, this.Answer);
        }

        /// <summary>
        /// Gets or sets the service version; clients of another version are refused. By default the version of the service contract's assembly.
        /// </summary>
        public string ServiceVersion { get; set; }

        /// <summary>
        /// Gets or sets the binding of the Blob Proxy endpoint.
        /// </summary>
        public string Binding { get; set; }

        /// <summary>
        /// Removes the service from the message bus.
        /// </summary>
        public void Dispose()
        {
            MessageBus.Unregister(Constants.BlobProxyApplicationId);
        }

        private IMessage Answer(IMessage message)
        {
            var query = (IQuery)message;
            var result = new WcfEndpointQueryResult { ServiceVersion = this.ServiceVersion };
            if (query.Command != "GetBlobProxyEndpoint")
            {
                result.Success = false;
                result.ErrorResult = new ErrorResult { ErrorCode = (int)ResultErrorCode.ProxyOperationFailed, ErrorMessage = "Command " + query.Command + " is not supported." };
            }
            else if (query.ClientVersion != this.ServiceVersion)
            {
                result.Success = false;
                result.ErrorResult = new ErrorResult { ErrorCode = (int)ResultErrorCode.ClientVersionCheckFailed, ErrorMessage = "Client version " + query.ClientVersion + " is not " + this.ServiceVersion + "." };
            }
            else
            {
                result.EndpointAddress = this.blobProxyEndpointAddress;
                result.Binding = this.Binding;
            }

            return result;
        }
    }
}
