/*
 * Result type pairing a proxy endpoint address with its service version.
 */
using Tekla.DataSharing.BlobProxyFacade;

namespace Tekla.DataSharing.BlobProxyFacade
{
    public interface IEndpointResult : IResult, IBaseObject
    {
        string EndpointAddress { get; set; }
        string ServiceVersion { get; set; }
    }
}
