namespace Tekla.DataSharing.BlobProxyFacade
{
    using System;
    using System.ServiceModel;
    using System.Threading;
    using Tekla.DataSharing.BlobProxyTransfer;

    /// <summary>
    /// Proxy connection holds communication channel to the Blob Proxy service.
    /// It uses keepalive mechanism to ask the Blob Proxy process to stay alive.
    /// </summary>
    public class ProxyConnection : Result, IProxyConnection, IDisposable
    {
        // Keepalive send interval
        private const int KeepAliveIntervalSeconds = 60;
        /// <summary>
        /// A service call that takes longer than this fails with a TimeoutException.
        /// </summary>
        private const int SendTimeoutSeconds = 5;
        /// <summary>
        /// Open blocks for up to this long before giving up.
        /// </summary>
        private const int ConnectTimeoutSeconds = 5;

        /// <summary>
        /// Timer for sending keepalive messages to Blob Proxy service.
        /// </summary>
        private Timer _keepAliveTimer;

        /// <summary>
        /// Hide the communication channel factory inside this class.
        /// Closing the factory will shutdown this client connection to service.
        /// </summary>
        private ChannelFactory<IBlobProxyChannel> _channelFactory;

        /// <summary>
        /// Client context for the service.
        /// </summary>
        private ClientContext _clientContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProxyConnection" /> class.
        /// </summary>
        public ProxyConnection()
        {
            // This is a failure carrier: callers set Success false on it, and BlobProxyService
            // stays null.
            this.Success = true; 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProxyConnection" /> class.
        /// </summary>
        /// <param name="clientContext">Client context.</param>
        /// <param name="channelFactory">Channel factory.</param>
        public ProxyConnection(
            ClientContext clientContext,
            ChannelFactory<IBlobProxyChannel> channelFactory)
        {
            this.Success = true;

            this._clientContext = clientContext;
            this._channelFactory = channelFactory;

            // First create a timer for keepalive messages and after that init channel because init starts channel creation and it is blocking operation
            this._keepAliveTimer = new Timer(this.SendKeepAlive, null, TimeSpan.FromSeconds(KeepAliveIntervalSeconds), TimeSpan.FromSeconds(KeepAliveIntervalSeconds));

            // If CreateChannel or Open throws, the exception leaves the constructor.
            // ConnectProxyService catches it and returns it as a failed connection.
            IBlobProxyChannel channel = this._channelFactory.CreateChannel();
            if (channel == null)
            {
                throw new Exception("Channel could not be opened.");
            }

            channel.OperationTimeout = TimeSpan.FromSeconds(SendTimeoutSeconds);
            channel.Open(TimeSpan.FromSeconds(ConnectTimeoutSeconds));
            this.BlobProxyService = channel;
        }

        /// <summary>
        /// Closes keep-alive timer and the channel factory.
        /// </summary>
        public void Dispose()
        {
            // The timer is disposed first so that no new keepalive starts on a channel that is
            // closing. A callback that is already running can still finish.
            try
            {
                if (this._keepAliveTimer != null)
                {
                    this._keepAliveTimer.Dispose();
                    this._keepAliveTimer = null;
                }

                if (this._channelFactory != null)
                {
                    // Closing ends up in exception for some reason
                    this._channelFactory.BeginClose(this.OnChannelClosed, null);
                }
            }
            catch (Exception)
            {
            }

            // After Dispose, calls made through this connection fail because the service reference
            // is cleared.
            this._channelFactory = null;
            this.BlobProxyService = null;
        }

        /// <summary>
        /// Gets or sets the Blob Proxy service client.
        /// </summary>
        public IBlobProxyService BlobProxyService { get; set; }

        /// <summary>
        /// Completion call back for closing the channel factory.
        /// This is possibly never called if the remote process isn't responding.
        /// </summary>
        /// <param name="result">Close result.</param>
        private void OnChannelClosed(IAsyncResult result)
        {
        }

        /// <summary>
        /// Send keepalive to the Blob Proxy service.
        /// </summary>
        /// <param name="state">Timer state.</param>
        private void SendKeepAlive(object state)
        {
            try
            {
                // Exceptions are swallowed because an unhandled exception on a timer thread would
                // end the process. A missed keepalive is retried at the next interval.
                BlobProxyService.KeepAlive(this._clientContext);
            }
            catch (Exception)
            {
            }
        }
    }
}
