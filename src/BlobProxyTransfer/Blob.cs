/*
 * Describes one stored blob by name, size and id, marked for both data-contract and binary
 * serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Tekla.DataSharing.BlobProxyTransfer
{
    [Serializable]
    [DataContract]
    public class Blob : BaseObject
    {
        /// <summary>
        /// The parameterless constructor skips every check and takes a fresh id from the base.
        /// </summary>
        public Blob()
        {

        }

        public Blob(string name, long size, Guid id)
            :base(id)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            // Only a size of exactly zero is refused; the base constructor has already checked the
            // id by this point.
            if (size == 0)
            {
                throw new ArgumentNullException("size");
            }

            Name = name;
            Size = size;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public long Size { get; set; }
    }
}
