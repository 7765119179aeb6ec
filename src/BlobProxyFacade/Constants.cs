/*
 * Holds one fixed application id for the blob proxy; every read parses it into a new but equal
 * Guid.
 */
using System;

namespace Tekla.DataSharing.BlobProxyFacade
{
    public static class Constants
    {
        public static Guid BlobProxyApplicationId
        {
            get { return new Guid("{823149AC-2179-42D2-A5A2-2A51FE4991CA}"); }
        }
    }
}
