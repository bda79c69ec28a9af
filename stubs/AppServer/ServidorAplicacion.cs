// Stand-in for the application server, not the real one: listens on 127.0.0.1, speaks net.tcp
// (framing and binary session encoding, without security) as the WCF client does, and hands each
// request to the ServicioKBiDatma of its connection.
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
using KBiDatmaBD.ServiceReference;
namespace AppServer
{
    public class ServidorAplicacion
    {
        private const string Ns = "http://kactus";
        private static readonly Type[] Conocidos = { typeof(object[]) };
        private TcpListener listener;
        private List<TcpClient> conexiones = new List<TcpClient>();

        public ServidorAplicacion(int puerto, Dictionary<string, string> usuarios, TextWriter log)
        {
            Puerto = puerto;
            Usuarios = usuarios;
            Log = log;
        }

        public int Puerto { get; private set; }
        public Dictionary<string, string> Usuarios { get; }
        public TextWriter Log { get; }
        public Dictionary<string, List<object>> Filas { get; } = new Dictionary<string, List<object>>();
        public Dictionary<string, object[]> Params { get; } = new Dictionary<string, object[]>();

        public void Iniciar()
        {
            listener = new TcpListener(IPAddress.Loopback, Puerto);
            listener.Start();
            Puerto = ((IPEndPoint)listener.LocalEndpoint).Port;
            TcpListener escucha = listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient cliente = escucha.AcceptTcpClient();
                        lock (conexiones)
                        {
                            conexiones.Add(cliente);
                        }
                        new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Detener()
        {
            listener.Stop();
            lock (conexiones)
            {
                conexiones.ForEach(cliente => cliente.Close());
                conexiones.Clear();
            }
        }

        private void Atender(TcpClient cliente)
        {
            ServicioKBiDatma servicio = new ServicioKBiDatma(this);
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            try
            {
                using Stream red = cliente.GetStream();
                while (true)
                {
                    int registro = red.ReadByte();
                    switch (registro)
                    {
                        case 0x00: Leer(red, 2); break;
                        case 0x01: case 0x03: Leer(red, 1); break;
                        case 0x02: Leer(red, LeerTamano(red)); break;
                        case 0x0C: red.WriteByte(0x0B); break;
                        case 0x06:
                            Message peticion = encoder.ReadMessage(new ArraySegment<byte>(Leer(red, LeerTamano(red))), buffers);
                            ArraySegment<byte> respuesta = encoder.WriteMessage(Responder(servicio, peticion, encoder.MessageVersion), int.MaxValue, buffers, 0);
                            red.WriteByte(0x06);
                            for (uint n = (uint)respuesta.Count; ; n >>= 7)
                            {
                                red.WriteByte((byte)(n < 0x80 ? n : (n & 0x7F) | 0x80));
                                if (n < 0x80) break;
                            }
                            red.Write(respuesta.Array, respuesta.Offset, respuesta.Count);
                            break;
                        case 0x07: red.WriteByte(0x07); return;
                        default: return;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                cliente.Close();
            }
        }

        private static byte[] Leer(Stream red, int tamano)
        {
            byte[] datos = new byte[tamano];
            red.ReadExactly(datos);
            return datos;
        }

        private static int LeerTamano(Stream red)
        {
            int tamano = 0;
            for (int corrimiento = 0; ; corrimiento += 7)
            {
                int b = red.ReadByte();
                if (b < 0) throw new EndOfStreamException();
                tamano |= (b & 0x7F) << corrimiento;
                if (b < 0x80) return tamano;
            }
        }

        /// <summary>
        /// Calls the operation named by the request's Action with the parameters of its body and
        /// builds the reply (result, then out and ref parameters) or a fault.
        /// </summary>
        private Message Responder(ServicioKBiDatma servicio, Message peticion, MessageVersion version)
        {
            string accion = peticion.Headers.Action;
            string operacion = accion.Substring(accion.LastIndexOf('/') + 1);
            MethodInfo metodo = typeof(IKBiDatmaWCF).GetMethod(operacion);
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] valores = new object[parametros.Length];
            XmlDictionaryReader lector = peticion.GetReaderAtBodyContents();
            lector.ReadStartElement(operacion, Ns);
            while (lector.MoveToContent() == XmlNodeType.Element)
            {
                ParameterInfo parametro = parametros.First(p => p.Name == lector.LocalName);
                valores[parametro.Position] = new DataContractSerializer(Tipo(parametro.ParameterType), Conocidos).ReadObject(lector, false);
            }
            Message respuesta;
            try
            {
                object resultado;
                lock (this)
                {
                    if (operacion != "ProgramLogin" && servicio.Usuario == null)
                    {
                        throw new FaultException("Sesion no iniciada");
                    }
                    resultado = Invocar(metodo, servicio, valores);
                }
                respuesta = Message.CreateMessage(version, accion + "Response", new Cuerpo(escritor =>
                {
                    escritor.WriteStartElement(operacion + "Response", Ns);
                    if (metodo.ReturnType != typeof(void))
                    {
                        new DataContractSerializer(metodo.ReturnType, operacion + "Result", Ns, Conocidos).WriteObject(escritor, resultado);
                    }
                    foreach (ParameterInfo parametro in parametros.Where(p => p.ParameterType.IsByRef))
                    {
                        new DataContractSerializer(Tipo(parametro.ParameterType), parametro.Name, Ns, Conocidos).WriteObject(escritor, valores[parametro.Position]);
                    }
                    escritor.WriteEndElement();
                }));
            }
            catch (FaultException e)
            {
                respuesta = Message.CreateMessage(version, new FaultCode("Receiver"), e.Message, accion + "Fault");
            }
            respuesta.Headers.RelatesTo = peticion.Headers.MessageId;
            return respuesta;
        }

        private static object Invocar(MethodInfo metodo, object servicio, object[] valores)
        {
            try
            {
                return metodo.Invoke(servicio, valores);
            }
            catch (TargetInvocationException e)
            {
                throw new FaultException(e.InnerException.Message);
            }
        }

        private static Type Tipo(Type tipo)
        {
            return tipo.IsByRef ? tipo.GetElementType() : tipo;
        }

        private class Cuerpo : BodyWriter
        {
            private Action<XmlDictionaryWriter> escribir;

            public Cuerpo(Action<XmlDictionaryWriter> escribir) : base(true)
            {
                this.escribir = escribir;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                escribir(writer);
            }
        }
    }
}
