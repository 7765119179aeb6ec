using Tekla.DataSharing.BlobProxyFacade;

namespace Tekla.DataSharing.BlobProxyFacade
{
	/// <summary>
	/// Interface for MessageBus request specification to get wcf endpoint addresses.
	/// </summary>
    public interface IWcfEndpointQueryResult : IQueryResult
    {
        /// <summary>
        /// Wcf endpoint address for the clients
        /// </summary>
        string EndpointAddress { get; set; }

        /// <summary>
        /// Wcf endpoint bindings
        /// </summary>
        string Binding { get; set; }
    }
}
