namespace Tekla.DataSharing.BlobProxyFacade
{
    using System;

    /// <summary>
    /// WCF endpoint query.
    /// </summary>
    public class WcfEndpointQuery : Query, IWcfEndPointQuery
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WcfEndpointQuery" /> class.
        /// </summary>
        public WcfEndpointQuery()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WcfEndpointQuery" /> class.
        /// </summary>
        /// <param name="command">The Query command.</param>
        public WcfEndpointQuery(string command)
        {
            // Null, empty and whitespace-only commands are all rejected, each with
            // ArgumentNullException, even when the argument is not null.
            if (string.IsNullOrWhiteSpace(command))
            {
                throw new ArgumentNullException("command");
            }

            this.Command = command;
        }
    }
}
