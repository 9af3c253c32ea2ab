// Stand-in for the application server: .NET Message Framing over a TcpListener, a thread per
// connection, each request dispatched to that connection's StandInService by its SOAP action.
using System;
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
using System.Xml;
using KBpRecEvBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// Registros y parámetros de un proveedor.
    /// </summary>
    public class Provider
    {
        public List<object> Records = new List<object>();
        public object Params;
    }

    /// <summary>
    /// Escucha en 127.0.0.1:Port y atiende cada conexión, una sesión, con su propio StandInService.
    /// </summary>
    public class StandInServer
    {
        private const string Ns = "http://kactus";
        private const string FaultAction = "http://www.w3.org/2005/08/addressing/soap/fault";
        private TcpListener listener;
        private List<TcpClient> connections = new List<TcpClient>();

        /// <summary>
        /// Los proveedores dados al iniciar; sus datos sobreviven a Stop y Start.
        /// </summary>
        public Dictionary<string, Provider> Providers = new Dictionary<string, Provider>();

        /// <summary>
        /// El servicio de cada sesión, en el orden en que se abrieron.
        /// </summary>
        public List<StandInService> Sessions = new List<StandInService>();

        public int Port { get; private set; }

        /// <summary>
        /// Milisegundos de espera tras atender cada mensaje y antes de responder.
        /// </summary>
        public int Delay;

        /// <summary>
        /// Port 0 toma un puerto libre al iniciar.
        /// </summary>
        public StandInServer(int port, string[] providers)
        {
            Port = port;
            foreach (string name in providers)
            {
                Providers[name] = new Provider();
            }
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            TcpListener own = listener;
            new Thread(() => Accept(own)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Deja de escuchar y corta las conexiones con un reset: sus sesiones se pierden.
        /// </summary>
        public void Stop()
        {
            listener.Stop();
            lock (connections)
            {
                connections.ForEach(c =>
                {
                    c.LingerState = new LingerOption(true, 0);
                    c.Close();
                });
                connections.Clear();
            }
        }

        private void Accept(TcpListener own)
        {
            try
            {
                while (true)
                {
                    TcpClient client = own.AcceptTcpClient();
                    lock (connections)
                    {
                        connections.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // Stop
            }
        }

        private void Serve(TcpClient client)
        {
            StandInService service = new StandInService(this);
            lock (Sessions)
            {
                Sessions.Add(service);
            }
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    int record;
                    while ((record = stream.ReadByte()) >= 0)
                    {
                        switch (record)
                        {
                            // The version, mode and known-encoding bytes are read and never
                            // checked, whereas a WCF net.tcp host refuses unsupported values with
                            // a fault record before closing.
                            case 0x00: // version
                                Read(stream, 2);
                                break;
                            case 0x01: // mode
                            case 0x03: // known encoding
                                Read(stream, 1);
                                break;
                            // The via address is skipped, so any path given by the client reaches
                            // this listener, whereas a WCF host matches the via against its
                            // endpoint address.
                            case 0x02: // via
                                Read(stream, ReadSize(stream));
                                break;
                            case 0x0C: // preamble end
                                stream.WriteByte(0x0B);
                                break;
                            case 0x06: // sized envelope
                                Message request = encoder.ReadMessage(new ArraySegment<byte>(Read(stream, ReadSize(stream))), buffers);
                                ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(service, request), int.MaxValue, buffers);
                                // The pause comes after the service has already run and before the
                                // reply is written, so a caller that times out has still had its
                                // call carried out; a WCF host has no such pause.
                                Thread.Sleep(Delay);
                                stream.WriteByte(0x06);
                                WriteSize(stream, reply.Count);
                                stream.Write(reply.Array, reply.Offset, reply.Count);
                                break;
                            case 0x07: // end
                                stream.WriteByte(0x07);
                                return;
                            // Any other record, an upgrade request among them, closes the
                            // connection with no fault record sent first, which a WCF net.tcp host
                            // would send.
                            default:
                                return;
                        }
                    }
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    // Conexión cortada por Stop o por el cliente
                }
                finally
                {
                    lock (connections)
                    {
                        connections.Remove(client);
                    }
                }
            }
        }

        /// <summary>
        /// Lee los parámetros que no son out, llama el método del contrato cuya Action es la del
        /// mensaje y arma la respuesta con su resultado y los parámetros out y ref, o una falta SOAP.
        /// </summary>
        private Message Dispatch(StandInService service, Message request)
        {
            MethodInfo method = typeof(IKBpRecEvWCF).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == request.Headers.Action);
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            XmlDictionaryReader reader = request.GetReaderAtBodyContents();
            reader.ReadStartElement(method.Name, Ns);
            while (reader.IsStartElement())
            {
                ParameterInfo parameter = parameters.First(p => p.Name == reader.LocalName);
                args[parameter.Position] = Serializer(parameter.ParameterType, parameter.Name).ReadObject(reader);
            }

            Message reply;
            try
            {
                if (service.User == null && method.Name != "ProgramLogin")
                {
                    throw new FaultException("La sesión no tiene usuario: llame primero ProgramLogin");
                }
                object result;
                lock (Providers)
                {
                    // Every call of every session runs under this one lock, so separate sessions
                    // are served one call at a time, whereas a WCF host with per-session instances
                    // lets different sessions run at once.
                    result = method.Invoke(service, BindingFlags.DoNotWrapExceptions, null, args, null);
                }
                reply = Message.CreateMessage(request.Version, method.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Body(writer =>
                {
                    writer.WriteStartElement(method.Name + "Response", Ns);
                    if (method.ReturnType != typeof(void))
                    {
                        Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                    }
                    foreach (ParameterInfo parameter in parameters.Where(p => p.ParameterType.IsByRef))
                    {
                        Serializer(parameter.ParameterType, parameter.Name).WriteObject(writer, args[parameter.Position]);
                    }
                    writer.WriteEndElement();
                }));
            }
            catch (FaultException e)
            {
                reply = Message.CreateMessage(request.Version, new FaultCode("Sender"), e.Message, FaultAction);
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        private static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, new[] { typeof(object[]) });
        }

        private static byte[] Read(Stream stream, int count)
        {
            byte[] data = new byte[count];
            stream.ReadExactly(data, 0, count);
            return data;
        }

        /// <summary>
        /// Tamaños: enteros de 7 bits, primero los bits bajos.
        /// </summary>
        private static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int part = Read(stream, 1)[0];
                size |= (part & 0x7F) << shift;
                if (part < 0x80)
                {
                    return size;
                }
            }
        }

        private static void WriteSize(Stream stream, int size)
        {
            for (; size >= 0x80; size >>= 7)
            {
                stream.WriteByte((byte)(size | 0x80));
            }
            stream.WriteByte((byte)size);
        }

        private class Body : BodyWriter
        {
            private Action<XmlDictionaryWriter> write;

            public Body(Action<XmlDictionaryWriter> write) : base(true)
            {
                this.write = write;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                write(writer);
            }
        }
    }
}
