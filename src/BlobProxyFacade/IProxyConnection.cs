/*
 * Disposable connection result exposing the proxy service contract that callers invoke.
 */
using System;
using Tekla.DataSharing.BlobProxyTransfer;

namespace Tekla.DataSharing.BlobProxyFacade
{
    public interface IProxyConnection : IResult, IDisposable
    {
        IBlobProxyService BlobProxyService { get; set; }
    }
}
