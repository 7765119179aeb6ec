namespace Tekla.DataSharing.BlobProxyFacade
{
    /// <summary>
    /// Interface for MessageBus request to get wcf endpoint addresses.
    /// </summary>
    public interface IWcfEndPointQuery : IQuery
    {
    }
}
