/*
 * Runs a sample session against an application server taken from the command line: it logs in,
 * assigns company EMP01, writes two employee rows, reads them back, asks for the server date and
 * runs a SELECT. Each result goes to the console through Texto. Set_Appserver has to come before
 * ProgramLogin, and every later call relies on the login.
 */
using System;
using KBiDatmaBD;
namespace Example
{
    public static class Program
    {
        // dotnet run --project example -- <host> <port> <user> <password>
        public static void Main(string[] args)
        {
            using KBiDatma datma = new KBiDatma();
            datma.Set_Appserver(args[0], args[1]);
            // A result of 1 is the failed-login case, and the run stops after printing the error
            // text.
            if (datma.ProgramLogin(new object[] { args[2], args[3] }, out object datosLogin, out string error) == 1)
            {
                Console.WriteLine(error);
                return;
            }
            Console.WriteLine("Login: " + Texto(datosLogin));

            datma.AsignaEmpresa(new object[] { "EMP01" });
            object owner = null;
            object filas = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            datma.AS_ApplyUpdates("Empleados", filas, 0, out int errores, ref owner);
            Console.WriteLine("AS_ApplyUpdates: " + errores + " errores");

            object parametros = DBNull.Value;
            // A Count of -1 asks for every row, because the shown server only truncates when Count
            // is zero or more.
            object registros = datma.AS_GetRecords("Empleados", -1, out int cuantos, 0, null, ref parametros, ref owner);
            Console.WriteLine("AS_GetRecords: " + cuantos + " registros: " + Texto(registros));

            Console.WriteLine("BuscarFechaServidor: " + datma.BuscarFechaServidor());

            int resultado = datma.EjecutarSQL(new object[] { "SELECT * FROM Empleados" }, out object datosSQL, out error);
            Console.WriteLine("EjecutarSQL: " + resultado + " " + Texto(datosSQL) + error);
        }

        private static string Texto(object valor)
        {
            // Flattens nested arrays recursively, so the two rows print as "[[1, Ana], [2,
            // Luis]]". Any non-array value goes through Convert.ToString, which turns null into an
            // empty string.
            return valor is object[] arreglo ? "[" + string.Join(", ", Array.ConvertAll(arreglo, Texto)) + "]" : Convert.ToString(valor);
        }
    }
}
