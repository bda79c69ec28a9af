/*
 * Each test builds a ServidorAplicacion on a free port with the single user ana/clave and a
 * StringWriter log. It then connects a fresh KBiDatma and logs in. xUnit creates one instance per
 * test, so the constructor and Dispose surround every test. The tests check how values cross the
 * wire: DBNull becomes [""], non-array params are wrapped, and ref params come back as "". They
 * also check that server faults reach the caller as COMException carrying the fault text, and that
 * the client recovers after the server restarts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using AppServer;
using KBiDatmaBD;
using Xunit;
namespace KBiDatmaBD.Tests
{
    /// <summary>
    /// Each test runs the real KBiDatma, logged in as ana, against its own stand-in server on a free
    /// loopback port.
    /// </summary>
    public class KBiDatmaServidorTests : IDisposable
    {
        /// <summary>
        /// The text the restart test expects at the end of the error from the first call after the
        /// connection drops.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Receives every line the server's Registrar writes, so a test can compare the exact
        /// sequence of logged operations.
        /// </summary>
        private StringWriter log = new StringWriter();
        private ServidorAplicacion servidor;
        private KBiDatma datma;
        private object owner = null;

        public KBiDatmaServidorTests()
        {
            // Port 0 lets the system pick a free port. Iniciar then stores the bound port in
            // Puerto, so Conectar must run after Iniciar.
            servidor = new ServidorAplicacion(0, new Dictionary<string, string> { { "ana", "clave" } }, log);
            servidor.Iniciar();
            datma = Conectar();
            // The login has to succeed here, because the server faults every operation other than
            // ProgramLogin while the session has no user.
            Assert.Equal(0, datma.ProgramLogin(new object[] { "ana", "clave" }, out object datosOut, out string error));
            Assert.Equal(new object[] { "ana" }, datosOut);
            Assert.Equal("", error);
        }

        public void Dispose()
        {
            // The client is released before the server stops, so its channel closes while the
            // connection is still open.
            datma.Dispose();
            servidor.Detener();
        }

        private KBiDatma Conectar()
        {
            KBiDatma nuevo = new KBiDatma();
            nuevo.Set_Appserver("127.0.0.1", servidor.Puerto.ToString());
            return nuevo;
        }

        /// <summary>
        /// Sends the rows as one object[] of rows. The server appends them to the provider and
        /// creates the provider if it is missing, so Grabar("Empleados") with no rows just creates
        /// an empty provider. The server returns null, and the test expects the client to turn that
        /// into DBNull.Value.
        /// </summary>
        private void Grabar(string proveedor, params object[][] filas)
        {
            Assert.Equal(DBNull.Value, datma.AS_ApplyUpdates(proveedor, filas.Cast<object>().ToArray(), 0, out int errores, ref owner));
            Assert.Equal(0, errores);
        }

        /// <summary>
        /// Round trip for params: GetRecords stores them per provider on the server, and
        /// AS_GetParams reads them back. For example, Parametros(7) stores {7} and returns [7],
        /// while the ref value itself comes back as "".
        /// </summary>
        private object Parametros(object parametros)
        {
            datma.AS_GetRecords("Empleados", -1, out int cuantos, 0, null, ref parametros, ref owner);
            Assert.Equal("", parametros);
            return datma.AS_GetParams("Empleados", ref owner);
        }

        /// <summary>
        /// Detener closes the listener and every connection. Iniciar binds the same port again,
        /// because Puerto already holds the real port. Rows survive because Filas lives in this
        /// object, but each per-connection session and its user are lost.
        /// </summary>
        private void Reiniciar()
        {
            servidor.Detener();
            servidor.Iniciar();
        }

        [Fact]
        public void DisposeCierraElCanal()
        {
            datma.Dispose();
            // After Dispose the test expects a COMException whose message names
            // ObjectDisposedException, not that exception itself.
            COMException error = Assert.Throws<COMException>(() => datma.Generic(new object[] { 1 }, out object datosOut));
            Assert.Contains("ObjectDisposedException", error.Message);
        }

        [Fact]
        public void ProgramLoginConClaveErradaDevuelveUnoConElTextoDelServidor()
        {
            using KBiDatma otro = Conectar();
            Assert.Equal(1, otro.ProgramLogin(new object[] { "ana", "mala" }, out object datosOut, out string error));
            Assert.Equal(new object[0], datosOut);
            Assert.Equal("Usuario o clave incorrectos", error);
            // The failed login left the second session without a user, so the next call faults
            // with exactly "Sesion no iniciada".
            Assert.Equal("Sesion no iniciada", Assert.Throws<COMException>(() => otro.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void ApplyUpdatesYGetRecordsLeenLasFilasGrabadas()
        {
            Grabar("Empleados", new object[] { 1, "Ana" }, new object[] { 2, "Luis" });
            object parametros = new object[] { "p1" };

            // With two rows stored, a Count of 1 returns only the first row and sets cuantos to 1.
            object registros = datma.AS_GetRecords("Empleados", 1, out int cuantos, 0, "", ref parametros, ref owner);

            Assert.Equal(new object[] { new object[] { 1, "Ana" } }, registros);
            Assert.Equal(1, cuantos);
            // The ref params come back as "" even though {"p1"} was sent.
            Assert.Equal("", parametros);
        }

        [Fact]
        public void GetRecordsEnvuelveLosParamsQueNoSonArreglo()
        {
            Grabar("Empleados");
            // DBNull becomes [""], a scalar such as 7 becomes [7], and an array passes through
            // unchanged.
            Assert.Equal(new object[] { "" }, Parametros(DBNull.Value));
            Assert.Equal(new object[] { 7 }, Parametros(7));
            Assert.Equal(new object[] { "a", 2 }, Parametros(new object[] { "a", 2 }));
        }

        [Fact]
        public void GetProviderNamesDevuelveLosNombresOrdenados()
        {
            Grabar("Empleados");
            Grabar("Cargos");
            // Names come back joined by commas in ordinal order, so Cargos comes first even though
            // it was written second.
            Assert.Equal("Cargos,Empleados", datma.AS_GetProviderNames());
        }

        [Fact]
        public void RowRequestYDataRequest()
        {
            Grabar("Empleados", new object[] { 1, "Ana" }, new object[] { 2, "Luis" });
            // Row is a zero-based index, so 1 selects the second row.
            Assert.Equal(new object[] { 2, "Luis" }, datma.AS_RowRequest("Empleados", 1, 0, ref owner));
            Assert.Equal(new object[] { "x", 3 }, datma.AS_DataRequest("Empleados", new object[] { "x", 3 }));
            Assert.Equal(new object[] { "" }, datma.AS_DataRequest("Empleados", DBNull.Value));
        }

        [Fact]
        public void ExecuteDeleteVaciaElProveedor()
        {
            Grabar("Empleados", new object[] { 1, "Ana" }, new object[] { 2, "Luis" });
            object parametros = null;

            datma.AS_Execute("Empleados", "DELETE", ref parametros, ref owner);

            // The ref params receive the count of deleted rows, 2. The provider still exists but
            // is empty, so the SELECT returns 0 with an empty array rather than "Proveedor
            // desconocido".
            Assert.Equal(2, parametros);
            Assert.Equal(0, datma.EjecutarSQL(new object[] { "SELECT * FROM Empleados" }, out object datosOut, out string error));
            Assert.Equal(new object[0], datosOut);
            Assert.Equal("Comando no soportado: UPDATE", Assert.Throws<COMException>(() => datma.AS_Execute("Empleados", "UPDATE", ref parametros, ref owner)).Message);
        }

        [Fact]
        public void GenericDevuelveLoQueRecibe()
        {
            Assert.Equal(2, datma.Generic(new object[] { 1, "x" }, out object datosOut));
            Assert.Equal(new object[] { 1, "x" }, datosOut);
            // DBNull is sent as the one-element array [""], so the count is 1.
            Assert.Equal(1, datma.Generic(DBNull.Value, out datosOut));
            Assert.Equal(new object[] { "" }, datosOut);
        }

        [Fact]
        public void BuscarFechaServidorDevuelveLaFechaDelServidor()
        {
            // The server and the test share the machine's clock, so a one-minute window on either
            // side is enough.
            Assert.InRange(datma.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasAsignaEmpresaYGenerarRMTLleganAlServidor()
        {
            datma.ActualizarSalidas("NOM01");
            datma.AsignaEmpresa(new object[] { "EMP01" });
            Assert.Equal(3, datma.GenerarRMT(new object[] { "a", "b", "c" }));
            // Each line is "user operation values" in call order. The final empty entry comes from
            // the newline ending the last WriteLine.
            Assert.Equal(new[] { "ana ActualizarSalidas NOM01", "ana AsignaEmpresa EMP01", "ana GenerarRMT a b c", "" }, log.ToString().Split(Environment.NewLine));
        }

        [Fact]
        public void BuscarPathProgramaArregloDevuelveLasRutas()
        {
            // Only the program names affect the result, and each one gets ".exe" appended.
            datma.BuscarPathProgramaArreglo(new object[] { "NOM01", "CON02" }, "", "A", "ana", out object datosOut);
            Assert.Equal(new object[] { "NOM01.exe", "CON02.exe" }, datosOut);
        }

        [Fact]
        public void EjecutarSQLDevuelveLasFilasOElError()
        {
            Grabar("Empleados", new object[] { 1, "Ana" });
            // Lowercase SQL is accepted because the server matches the SELECT pattern while
            // ignoring case.
            Assert.Equal(0, datma.EjecutarSQL(new object[] { "select * from Empleados" }, out object datosOut, out string error));
            Assert.Equal(new object[] { new object[] { 1, "Ana" } }, datosOut);
            Assert.Equal(1, datma.EjecutarSQL(new object[] { "SELECT * FROM Cargos" }, out datosOut, out error));
            Assert.Equal("Proveedor desconocido: Cargos", error);
            Assert.Equal(1, datma.EjecutarSQL(new object[] { "DELETE FROM Empleados" }, out datosOut, out error));
            Assert.Equal("SQL no soportado: DELETE FROM Empleados", error);
        }

        [Fact]
        public void LosErroresLleganComoCOMException()
        {
            Assert.Equal("Proveedor desconocido: Cargos", Assert.Throws<COMException>(() => datma.AS_GetParams("Cargos", ref owner)).Message);
            // Here a plain string is passed instead of an object[]. The test expects the call to
            // throw, with a message that starts with the exception type name followed by two
            // spaces.
            COMException error = Assert.Throws<COMException>(() => datma.EjecutarSQL("SELECT * FROM Cargos", out object datosOut, out string texto));
            Assert.StartsWith("System.InvalidCastException  ", error.Message);
        }

        [Fact]
        public void ReconectaYVuelveAIniciarSesionTrasCaerLaConexion()
        {
            Grabar("Empleados", new object[] { 1, "Ana" });
            object parametros = DBNull.Value;
            Reiniciar();
            // The first call after the restart fails with the inactivity text. The next call
            // returns the stored rows, so the client has reconnected and logged in again.
            Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => datma.Generic(new object[] { 1 }, out object datosOut)).Message);
            Assert.Equal(new object[] { new object[] { 1, "Ana" } }, datma.AS_GetRecords("Empleados", -1, out int cuantos, 0, null, ref parametros, ref owner));
            Reiniciar();
            // After the second restart the first call, EjecutarSQL, is expected to succeed at once
            // and return the rows written before both restarts.
            Assert.Equal(0, datma.EjecutarSQL(new object[] { "SELECT * FROM Empleados" }, out object filas, out string error));
            Assert.Equal(new object[] { new object[] { 1, "Ana" } }, filas);
        }
    }
}
