using System.ServiceModel;

namespace Tekla.DataSharing.BlobProxyTransfer
{
    /// <summary>
    /// Client channel to the Blob Proxy service.
    /// </summary>
    public interface IBlobProxyChannel : IBlobProxyService, IClientChannel
    {
    }
}
