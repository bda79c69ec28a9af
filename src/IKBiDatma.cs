/*
 * COM-visible interface with a fixed GUID that declares the extra server calls KBiDatma offers COM
 * clients beyond IAppServer: endpoint setup, login, generic data exchange, the server date,
 * program paths and SQL execution.
 */
using System;
using System.Runtime.InteropServices;
namespace KBiDatmaBD
{
[ComVisible(true)]
[Guid("A35FD1F4-6EE7-40B9-A5D9-1928A7ECD052")]
public interface IKBiDatma
{
  void Set_Appserver(string host, string port);
  int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
  int Generic(Object pDataIN, out Object pDataOUT);
  DateTime BuscarFechaServidor();
  void ActualizarSalidas(string pStCodProg);
  void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
  int GenerarRMT(object pDataIN);
  void AsignaEmpresa(object pDataIN);
  int EjecutarSQL(object pDataIN, out Object pDataOUT,out string pStError);
}
}
