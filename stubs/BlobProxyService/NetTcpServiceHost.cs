// Stand-in for the Blob Proxy service's WCF net.tcp host, which can't be had here (no server-side WCF is served).
// It speaks what the real WCF client of NetTcpBinding(SecurityMode.None) with a reliable session speaks:
// .NET Message Framing (duplex, binary session encoding), WS-ReliableMessaging February 2005 and
// WS-Addressing 1.0 over SOAP 1.2, and dispatches each request by its Action to the service contract.
namespace Tekla.DataSharing.BlobProxyStandIn
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Hosts a service contract on net.tcp://127.0.0.1:port/BlobProxyService.
    /// </summary>
    /// <typeparam name="TContract">The service contract.</typeparam>
    public sealed class NetTcpServiceHost<TContract> : IDisposable
    {
        private const string RmNamespace = "http://schemas.xmlsoap.org/ws/2005/02/rm";
        private const string ContractNamespace = "http://tempuri.org/";
        private static readonly XNamespace Rm = RmNamespace;
        private static readonly XNamespace Wsa = "http://www.w3.org/2005/08/addressing";
        private static readonly MessageVersion Version = MessageVersion.Soap12WSAddressing10;

        private readonly TContract service;
        private readonly Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        private readonly ConcurrentDictionary<Socket, bool> connections = new ConcurrentDictionary<Socket, bool>();
        private readonly MessageEncoderFactory encoderFactory = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory();
        private readonly BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
        private int runningSessions;

        /// <summary>
        /// Initializes a new instance of the <see cref="NetTcpServiceHost{TContract}" /> class and starts listening.
        /// </summary>
        /// <param name="service">The service that answers the requests.</param>
        /// <param name="port">Port on 127.0.0.1; 0 takes a free one.</param>
        public NetTcpServiceHost(TContract service, int port)
        {
            this.service = service;
            if (OperatingSystem.IsLinux())
            {
                // TCP_MAXSEG: replies over about 64 KB stall for seconds on Linux loopback against the client's 8 KB socket buffers.
                this.listener.SetRawSocketOption(6, 2, BitConverter.GetBytes(4096));
            }

            this.listener.Bind(new IPEndPoint(IPAddress.Loopback, port));
            this.listener.Listen();
            this.EndpointAddress = "net.tcp://127.0.0.1:" + ((IPEndPoint)this.listener.LocalEndPoint).Port + "/BlobProxyService";
            Task.Run(this.AcceptConnections);
        }

        /// <summary>
        /// Gets the endpoint address that clients connect to.
        /// </summary>
        public string EndpointAddress { get; private set; }

        /// <summary>
        /// Stops listening, lets the sessions that are closing finish for a few seconds, and closes the open connections.
        /// </summary>
        public void Dispose()
        {
            this.listener.Dispose();
            SpinWait.SpinUntil(() => Volatile.Read(ref this.runningSessions) == 0, TimeSpan.FromSeconds(5));
            foreach (var connection in this.connections.Keys)
            {
                connection.Dispose();
            }
        }

        private static int ReadByte(Stream stream)
        {
            var value = stream.ReadByte();
            if (value < 0)
            {
                throw new EndOfStreamException();
            }

            return value;
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            var bytes = new byte[count];
            stream.ReadExactly(bytes);
            return bytes;
        }

        private static int ReadSize(Stream stream)
        {
            int size = 0, shift = 0, value;
            do
            {
                value = ReadByte(stream);
                size |= (value & 0x7F) << shift;
                shift += 7;
            }
            while ((value & 0x80) != 0);
            return size;
        }

        private static XElement ReadHeader(Message message, string name)
        {
            var index = message.Headers.FindHeader(name, RmNamespace);
            return index < 0 ? null : (XElement)XNode.ReadFrom(message.Headers.GetReaderAtHeader(index));
        }

        private async Task AcceptConnections()
        {
            while (true)
            {
                Socket connection;
                try
                {
                    connection = await this.listener.AcceptAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }

                this.connections[connection] = true;
                _ = Task.Run(() => this.Serve(connection));
            }
        }

        private void Serve(Socket connection)
        {
            try
            {
                using (var stream = new NetworkStream(connection, true))
                {
                    // The client pools connections: after a session ends, a new preamble may start another one.
                    while (ReadPreamble(stream))
                    {
                        stream.WriteByte(0x0B);
                        Interlocked.Increment(ref this.runningSessions);
                        try
                        {
                            new Session(this, stream, this.encoderFactory.CreateSessionEncoder()).Run();
                        }
                        finally
                        {
                            Interlocked.Decrement(ref this.runningSessions);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The client went away or aborted; the host goes on.
            }
            finally
            {
                this.connections.TryRemove(connection, out _);
                connection.Dispose();
            }
        }

        /// <summary>
        /// Reads the preamble records up to the preamble end; false when the client closed the connection instead.
        /// </summary>
        private static bool ReadPreamble(Stream stream)
        {
            // Preamble records are only skipped here, so any version, mode, via and encoding is
            // taken and every session reaches the one hosted contract. A WCF net.tcp listener
            // checks these records and answers an unsupported version, mode or encoding, or a via
            // with no endpoint, with a fault record instead of the preamble acknowledgement.
            var record = stream.ReadByte();
            while (record != 0x0C)
            {
                switch (record)
                {
                    case -1:
                        return false;
                    case 0x00: // version
                        ReadBytes(stream, 2);
                        break;
                    case 0x01: // mode
                    case 0x03: // known encoding
                        ReadByte(stream);
                        break;
                    case 0x02: // via
                        ReadBytes(stream, ReadSize(stream));
                        break;
                    default:
                        throw new ProtocolException("Unexpected preamble record " + record + ".");
                }

                record = ReadByte(stream);
            }

            return true;
        }

        /// <summary>
        /// One framing session carrying one reliable session: the client's sequence of requests and the offered sequence of replies.
        /// </summary>
        private sealed class Session
        {
            private readonly NetTcpServiceHost<TContract> host;
            private readonly Stream stream;
            private readonly MessageEncoder encoder;
            private readonly SortedSet<long> received = new SortedSet<long>();
            private string inputId;
            private string offerId;
            private long lastSent;

            public Session(NetTcpServiceHost<TContract> host, Stream stream, MessageEncoder encoder)
            {
                this.host = host;
                this.stream = stream;
                this.encoder = encoder;
            }

            public void Run()
            {
                while (true)
                {
                    var record = ReadByte(this.stream);
                    if (record == 0x07)
                    {
                        this.stream.WriteByte(0x07);
                        return;
                    }

                    if (record != 0x06)
                    {
                        throw new ProtocolException("Unexpected framing record " + record + ".");
                    }

                    var bytes = ReadBytes(this.stream, ReadSize(this.stream));
                    using (var message = this.encoder.ReadMessage(new ArraySegment<byte>(bytes), this.host.buffers))
                    {
                        this.Receive(message);
                    }
                }
            }

            private void Receive(Message message)
            {
                var action = message.Headers.Action;
                var sequence = ReadHeader(message, "Sequence");
                if (action == RmNamespace + "/CreateSequence")
                {
                    this.offerId = ((XElement)XNode.ReadFrom(message.GetReaderAtBodyContents())).Element(Rm + "Offer").Element(Rm + "Identifier").Value;
                    this.inputId = this.inputId ?? "urn:uuid:" + Guid.NewGuid();
                    var response = new XElement(
                        Rm + "CreateSequenceResponse",
                        new XElement(Rm + "Identifier", this.inputId),
                        new XElement(Rm + "Accept", new XElement(Rm + "AcksTo", new XElement(Wsa + "Address", message.Headers.To.AbsoluteUri))));
                    this.Send(CreateMessage(action + "Response", response), message.Headers.MessageId, false);
                }
                else if (action == RmNamespace + "/TerminateSequence")
                {
                    this.Send(CreateMessage(action, new XElement(Rm + "TerminateSequence", new XElement(Rm + "Identifier", this.offerId))), null, false);
                }
                else if (sequence != null)
                {
                    // Each new message number is run as soon as it arrives, in arrival order. A
                    // WCF reliable session with ordered delivery, which is the NetTcpBinding
                    // default, holds a message back until every lower number has arrived.
                    if (!this.received.Add((long)sequence.Element(Rm + "MessageNumber")))
                    {
                        // A resend of a request already taken: acknowledge it, do not run it twice.
                        this.SendAcknowledgement();
                    }
                    else if (action == RmNamespace + "/LastMessage")
                    {
                        this.Send(Message.CreateMessage(Version, action), null, true, true);
                    }
                    else
                    {
                        this.Dispatch(message);
                    }
                }
                else if (action == RmNamespace + "/AckRequested")
                {
                    this.SendAcknowledgement();
                }
            }

            private void Dispatch(Message request)
            {
                var action = request.Headers.Action;
                var operation = action.Substring(action.LastIndexOf('/') + 1);
                var method = typeof(TContract).GetMethod(operation);
                Message reply;
                try
                {
                    // WCF takes an operation's action from the ServiceContract and
                    // OperationContract names and namespace, which attributes can change. This
                    // stub accepts only the tempuri.org namespace, the interface's type name and a
                    // public method whose name is the action's last segment, and it reads the
                    // parameters under that namespace.
                    if (method == null || action != ContractNamespace + typeof(TContract).Name + "/" + operation)
                    {
                        throw new ActionNotSupportedException("Action " + action + " is not supported.");
                    }

                    var arguments = new List<object>();
                    using (var reader = request.GetReaderAtBodyContents())
                    {
                        reader.ReadStartElement(operation, ContractNamespace);
                        foreach (var parameter in method.GetParameters())
                        {
                            arguments.Add(new DataContractSerializer(parameter.ParameterType, parameter.Name, ContractNamespace).ReadObject(reader));
                        }
                    }

                    // The client resends a request it has no acknowledgement for after about 400 ms: acknowledge a slow one first.
                    var work = Task.Run(() => method.Invoke(this.host.service, BindingFlags.DoNotWrapExceptions, null, arguments.ToArray(), null));
                    if (!((IAsyncResult)work).AsyncWaitHandle.WaitOne(200))
                    {
                        this.SendAcknowledgement();
                    }

                    reply = Message.CreateMessage(Version, action + "Response", new OperationResponse(operation, method.ReturnType, work.GetAwaiter().GetResult()));
                }
                catch (Exception ex)
                {
                    // The fault's subcode carries the exception's type name and its reason carries
                    // the exception's message. A WCF service host sends neither by default: it
                    // gives a generic internal-error reason unless IncludeExceptionDetailInFaults
                    // is turned on.
                    var code = new FaultCode("Receiver", new FaultCode(ex.GetType().Name, ContractNamespace));
                    reply = Message.CreateMessage(Version, code, ex.Message, Wsa.NamespaceName + "/soap/fault");
                }

                this.Send(reply, request.Headers.MessageId, true);
            }

            private static Message CreateMessage(string action, XElement body)
            {
                return Message.CreateMessage(Version, action, body.CreateReader());
            }

            private void SendAcknowledgement()
            {
                this.Send(Message.CreateMessage(Version, RmNamespace + "/SequenceAcknowledgement"), null, false, false, true);
            }

            /// <summary>
            /// Sends a message: a sequenced one on the offered sequence with the acknowledgement of the requests received.
            /// </summary>
            private void Send(Message message, UniqueId relatesTo, bool sequenced, bool lastMessage = false, bool acknowledge = false)
            {
                using (message)
                {
                    if (relatesTo != null)
                    {
                        message.Headers.RelatesTo = relatesTo;
                    }

                    if (sequenced)
                    {
                        message.Headers.Add(new ElementHeader(new XElement(
                            Rm + "Sequence",
                            new XElement(Rm + "Identifier", this.offerId),
                            new XElement(Rm + "MessageNumber", ++this.lastSent),
                            lastMessage ? new XElement(Rm + "LastMessage") : null)));
                    }

                    if (sequenced || acknowledge)
                    {
                        message.Headers.Add(new ElementHeader(this.Acknowledgement()));
                    }

                    var encoded = this.encoder.WriteMessage(message, int.MaxValue, this.host.buffers);
                    var record = new List<byte> { 0x06 };
                    for (var size = (uint)encoded.Count; ; size >>= 7)
                    {
                        record.Add((byte)(size < 0x80 ? size : (size & 0x7F) | 0x80));
                        if (size < 0x80)
                        {
                            break;
                        }
                    }

                    record.AddRange(encoded);
                    this.stream.Write(record.ToArray());
                }
            }

            private XElement Acknowledgement()
            {
                var acknowledgement = new XElement(Rm + "SequenceAcknowledgement", new XElement(Rm + "Identifier", this.inputId));
                long lower = 0, upper = -1;
                foreach (var number in this.received.Append(long.MaxValue))
                {
                    if (number != upper + 1 && upper >= lower)
                    {
                        acknowledgement.Add(new XElement(Rm + "AcknowledgementRange", new XAttribute("Lower", lower), new XAttribute("Upper", upper)));
                    }

                    if (number != upper + 1)
                    {
                        lower = number;
                    }

                    upper = number;
                }

                return acknowledgement;
            }
        }

        /// <summary>
        /// A header written from an element: its name, namespace and children.
        /// </summary>
        private sealed class ElementHeader : MessageHeader
        {
            private readonly XElement element;

            public ElementHeader(XElement element)
            {
                this.element = element;
            }

            public override string Name => this.element.Name.LocalName;

            public override string Namespace => this.element.Name.NamespaceName;

            public override bool MustUnderstand => this.Name == "Sequence";

            protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
            {
                foreach (var node in this.element.Nodes())
                {
                    node.WriteTo(writer);
                }
            }
        }

        /// <summary>
        /// The body of an operation's reply: OperationResponse holding OperationResult.
        /// </summary>
        private sealed class OperationResponse : BodyWriter
        {
            private readonly string operation;
            private readonly Type type;
            private readonly object result;

            public OperationResponse(string operation, Type type, object result)
                : base(true)
            {
                this.operation = operation;
                this.type = type;
                this.result = result;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(this.operation + "Response", ContractNamespace);
                // The reply is serialized with DataContractSerializer under the method's return
                // type. A WCF operation can be set to another serializer, such as XmlSerializer
                // through XmlSerializerFormat, and this stub ignores that setting.
                new DataContractSerializer(this.type, this.operation + "Result", ContractNamespace).WriteObject(writer, this.result);
                writer.WriteEndElement();
            }
        }
    }
}
