// Stand-in for the application server's service, not the real one: one object per connection
// (the session), holding the logged-in user; rows and params live in the ServidorAplicacion.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using KBiDatmaBD.ServiceReference;
namespace AppServer
{
    public class ServicioKBiDatma : IKBiDatmaWCF
    {
        private ServidorAplicacion servidor;

        public ServicioKBiDatma(ServidorAplicacion servidor)
        {
            this.servidor = servidor;
        }

        public string Usuario { get; private set; }

        private List<object> Filas(string ProviderName)
        {
            if (!servidor.Filas.ContainsKey(ProviderName))
            {
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            }
            return servidor.Filas[ProviderName];
        }

        private void Registrar(string operacion, object[] valores)
        {
            servidor.Log.WriteLine(Usuario + " " + operacion + " " + string.Join(" ", valores));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            if (!servidor.Filas.ContainsKey(ProviderName))
            {
                servidor.Filas[ProviderName] = new List<object>();
            }
            servidor.Filas[ProviderName].AddRange((object[])Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<object> filas = Filas(ProviderName);
            object[] registros = (Count >= 0 ? filas.Take(Count) : filas).ToArray();
            servidor.Params[ProviderName] = Params;
            RecsOut = registros.Length;
            return registros;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Filas(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", servidor.Filas.Keys.OrderBy(nombre => nombre, StringComparer.Ordinal));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Filas(ProviderName);
            return servidor.Params.GetValueOrDefault(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Filas(ProviderName)[Convert.ToInt32(Row)];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            List<object> filas = Filas(ProviderName);
            if (CommandText != "DELETE")
            {
                throw new FaultException("Comando no soportado: " + CommandText);
            }
            Params = filas.Count;
            filas.Clear();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuario = (string)pDataIN[0];
            if (servidor.Usuarios.GetValueOrDefault(usuario) != (string)pDataIN[1])
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            Usuario = usuario;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", new object[] { pStCodProg });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(programa => (object)(programa + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Match select = Regex.Match((string)pDataIN[0], @"^SELECT \* FROM (\w+)$", RegexOptions.IgnoreCase);
            pDataOUT = new object[0];
            if (!select.Success)
            {
                pStError = "SQL no soportado: " + pDataIN[0];
                return 1;
            }
            string proveedor = select.Groups[1].Value;
            if (!servidor.Filas.ContainsKey(proveedor))
            {
                pStError = "Proveedor desconocido: " + proveedor;
                return 1;
            }
            pDataOUT = servidor.Filas[proveedor].ToArray();
            pStError = "";
            return 0;
        }
    }
}
