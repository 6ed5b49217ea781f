// Stand-in for the application server: answers net.tcp (.NET message framing, binary session
// encoding, security None) on 127.0.0.1, one TCP connection a session, and dispatches each request
// to a Servicio of its own by the contract's actions.
namespace KBeAutraWCF
{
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
    using System.Text;
    using System.Threading.Tasks;
    using System.Xml;
    using KBeAutraBD.ServiceReference;

    public class Servidor
    {
        private const string Ns = "http://kactus";
        private static readonly Type[] Conocidos = { typeof(object[]) };
        private static readonly BufferManager Buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
        private static readonly Dictionary<string, MethodInfo> Operaciones = typeof(IKBeAutraWCF).GetMethods()
            .ToDictionary(m => m.GetCustomAttribute<OperationContractAttribute>().Action);

        private readonly TcpListener listener;
        private readonly string carpeta;
        private readonly IDictionary<string, string> usuarios;
        private readonly List<TcpClient> sesiones = new List<TcpClient>();

        public Servidor(int puerto, string carpeta, IDictionary<string, string> usuarios)
        {
            listener = new TcpListener(IPAddress.Loopback, puerto);
            this.carpeta = carpeta;
            this.usuarios = usuarios;
        }

        public void Start()
        {
            listener.Start();
            Task.Run(() =>
            {
                for (;;)
                {
                    TcpClient cliente;
                    try { cliente = listener.AcceptTcpClient(); }
                    catch (SocketException) { return; }
                    catch (ObjectDisposedException) { return; }
                    lock (sesiones) { sesiones.Add(cliente); }
                    Task.Run(() => Atender(cliente));
                }
            });
        }

        /// <summary>
        /// Stops listening and closes the open sessions.
        /// </summary>
        public void Stop()
        {
            listener.Stop();
            lock (sesiones)
            {
                sesiones.ForEach(s => s.Close());
                sesiones.Clear();
            }
        }

        private void Atender(TcpClient cliente)
        {
            try
            {
                using (cliente)
                using (var stream = cliente.GetStream())
                {
                    string via = null;
                    for (int registro = stream.ReadByte(); registro != 0x0C; registro = stream.ReadByte())
                    {
                        switch (registro)
                        {
                            case 0x00: Bytes(stream, 2); break;
                            case 0x01: case 0x03: Bytes(stream, 1); break;
                            case 0x02: via = Encoding.UTF8.GetString(Bytes(stream, Size(stream))); break;
                            default: throw new IOException("Unexpected preamble record " + registro);
                        }
                    }
                    stream.WriteByte(0x0B);

                    var encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                    string baseDatos = new Uri(via).AbsolutePath.Trim('/');
                    using (var servicio = new Servicio(Path.Combine(carpeta, baseDatos + ".db"), baseDatos, usuarios))
                    {
                        for (int registro = stream.ReadByte(); registro == 0x06; registro = stream.ReadByte())
                        {
                            Message request = encoder.ReadMessage(new ArraySegment<byte>(Bytes(stream, Size(stream))), Buffers);
                            ArraySegment<byte> reply = encoder.WriteMessage(Despachar(servicio, request), int.MaxValue, Buffers);
                            stream.WriteByte(0x06);
                            WriteSize(stream, reply.Count);
                            stream.Write(reply.Array, reply.Offset, reply.Count);
                        }
                        // End record (or the stream closed): answer End and close the session.
                        stream.WriteByte(0x07);
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                lock (sesiones) { sesiones.Remove(cliente); }
            }
        }

        private static Message Despachar(Servicio servicio, Message request)
        {
            Message reply;
            try
            {
                MethodInfo operacion = Operaciones[request.Headers.Action];
                if (servicio.Usuario == null && operacion.Name != "ProgramLogin" && operacion.Name != "BuscarFechaServidor")
                {
                    throw new InvalidOperationException("Sesión no iniciada");
                }
                ParameterInfo[] parametros = operacion.GetParameters();
                var args = new object[parametros.Length];
                using (XmlDictionaryReader reader = request.GetReaderAtBodyContents())
                {
                    reader.ReadStartElement(operacion.Name, Ns);
                    for (int i = 0; i < parametros.Length; i++)
                    {
                        if (!parametros[i].IsOut)
                        {
                            args[i] = Serializador(Tipo(parametros[i]), parametros[i].Name).ReadObject(reader);
                        }
                    }
                }
                object resultado = operacion.Invoke(servicio, args);
                string replyAction = operacion.GetCustomAttribute<OperationContractAttribute>().ReplyAction;
                reply = Message.CreateMessage(request.Version, replyAction, new Respuesta(operacion, resultado, args));
            }
            catch (Exception ex)
            {
                string texto = (ex is TargetInvocationException ? ex.InnerException : ex).Message;
                reply = Message.CreateMessage(request.Version, new FaultCode("Sender"), texto, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        private static Type Tipo(ParameterInfo parametro)
        {
            return parametro.ParameterType.IsByRef ? parametro.ParameterType.GetElementType() : parametro.ParameterType;
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo, nombre, Ns, Conocidos);
        }

        private static byte[] Bytes(Stream stream, int count)
        {
            var buffer = new byte[count];
            stream.ReadExactly(buffer);
            return buffer;
        }

        private static int Size(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = stream.ReadByte();
                if (b < 0) { throw new EndOfStreamException(); }
                size |= (b & 0x7F) << shift;
                if (b < 0x80) { return size; }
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

        /// <summary>
        /// Reply body: the Response wrapper, the Result unless void, then the out and ref parameters.
        /// </summary>
        private class Respuesta : BodyWriter
        {
            private readonly MethodInfo operacion;
            private readonly object resultado;
            private readonly object[] args;

            public Respuesta(MethodInfo operacion, object resultado, object[] args) : base(true)
            {
                this.operacion = operacion;
                this.resultado = resultado;
                this.args = args;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(operacion.Name + "Response", Ns);
                if (operacion.ReturnType != typeof(void))
                {
                    Serializador(operacion.ReturnType, operacion.Name + "Result").WriteObject(writer, resultado);
                }
                ParameterInfo[] parametros = operacion.GetParameters();
                for (int i = 0; i < parametros.Length; i++)
                {
                    if (parametros[i].ParameterType.IsByRef)
                    {
                        Serializador(Tipo(parametros[i]), parametros[i].Name).WriteObject(writer, args[i]);
                    }
                }
                writer.WriteEndElement();
            }
        }
    }
}
