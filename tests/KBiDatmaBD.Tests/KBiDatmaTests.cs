using System;
using System.Net;
using System.Net.Sockets;
using KBiDatmaBD;
using Xunit;
namespace KBiDatmaBD.Tests
{
    public class KBiDatmaTests
    {
        [Fact]
        public void ProgramLoginSinServidorDevuelveCeroConElError()
        {
            // Binding port 0 gets a free port, and stopping the listener leaves nothing there, so
            // the connection is refused.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            using KBiDatma datma = new KBiDatma();
            datma.Set_Appserver("127.0.0.1", puerto.ToString());

            int resultado = datma.ProgramLogin(new object[] { "ana", "clave" }, out object datosOut, out string error);

            // An unreachable server gives 0, not 1; the error names host and port.
            Assert.Equal(0, resultado);
            Assert.Equal(0, datosOut);
            Assert.Contains("127.0.0.1:" + puerto, error);
        }
    }
}
