// Stand-in for the message bus client library Tekla.Technology.Messaging, which can't be had here.
// The bus runs in-process: services register under their application id and answer the queries sent to it.
namespace Tekla.Technology.Messaging
{
    using System;
    using System.Collections.Concurrent;

    /// <summary>
    /// The message bus: a registry of services by application id.
    /// </summary>
    public static class MessageBus
    {
        private static readonly ConcurrentDictionary<Guid, Func<IMessage, IMessage>> Services = new ConcurrentDictionary<Guid, Func<IMessage, IMessage>>();

        /// <summary>
        /// Registers a service that answers the queries sent to an application id.
        /// </summary>
        /// <param name="applicationId">Application id.</param>
        /// <param name="service">Answers a query.</param>
        public static void Register(Guid applicationId, Func<IMessage, IMessage> service)
        {
            Services[applicationId] = service;
        }

        /// <summary>
        /// Removes the service of an application id from the bus.
        /// </summary>
        /// <param name="applicationId">Application id.</param>
        public static void Unregister(Guid applicationId)
        {
            Services.TryRemove(applicationId, out _);
        }

        /// <summary>
        /// Finds the service registered for an application id.
        /// </summary>
        /// <param name="applicationId">Application id.</param>
        /// <returns>The service, or null when none is registered.</returns>
        internal static Func<IMessage, IMessage> FindService(Guid applicationId)
        {
            Func<IMessage, IMessage> service;
            return Services.TryGetValue(applicationId, out service) ? service : null;
        }
    }
}
