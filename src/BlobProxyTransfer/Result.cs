/*
 * Defines the base result, which starts out successful with code Ok and an empty message, and a
 * result that holds a list of block numbers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Tekla.DataSharing.BlobProxyTransfer
{
    [DataContract]
    public class Result
    {
        public Result()
        {
            Success = true;
            ErrorCode = ResultErrorCode.Ok;
            ErrorMessage = String.Empty;
        }

        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public ResultErrorCode ErrorCode { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }

    [DataContract]
    public class BlockNumberListResult : Result
    {
        public BlockNumberListResult()
        {
            // The list is created up front, so a new result reports an empty list rather than
            // null.
            BlobNumberList = new List<int>();
        }

        [DataMember]
        public List<int> BlobNumberList { get; set; }
    }
}
