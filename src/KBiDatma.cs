/*
 * A COM-visible class that lets COM clients reach a WCF service through two interfaces, IAppServer
 * and IKBiDatma. It forwards each call to an IKBiDatmaWCF channel and reshapes COM arguments such
 * as DBNull or single values into the object[] the contract expects. Set_Appserver must run first,
 * because it stores the host and port and builds the channel. ProgramLogin stores the login input.
 * Most IAppServer calls, and EjecutarSQL, handle a lost connection by having InicializaServer
 * rebuild the channel and replay that login, then sending the call once more. The other calls turn
 * WCF errors into COMException, and Dispose ends the last channel.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using KBiDatmaBD.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;
namespace KBiDatmaBD
{
    /// <summary>
    /// COM clients create this class by the ProgId KBiDatmaBD.KBiDatma. AutoDual exposes its public
    /// members, the IAppServer ones included, through a dual class interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("2AC2ABE2-D4E4-448E-B383-C60A5059A3E7")]
    [ProgId("KBiDatmaBD.KBiDatma")]
    [ClassInterface(ClassInterfaceType.AutoDual)]

    public class KBiDatma : IKBiDatma, IAppServer, IDisposable
    {
        /// <summary>
        /// Added after the exception type name whenever a timeout or lost connection is reported
        /// instead of retried. It asks the user to enter again because the inactivity time was
        /// exceeded.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Replaced on every reconnect. Set_Appserver aborts the previous channel before it builds
        /// the new one, and Dispose closes the last.
        /// </summary>
        private IKBiDatmaWCF com;
        /// <summary>
        /// The last login input. ProgramLogin stores it so InicializaServer can send the same login
        /// on a rebuilt channel.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// These receive the output and error text of the replayed login in InicializaServer. An
        /// int in g_data_out marks a replay that failed to connect.
        /// </summary>
        private Object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The endpoint arguments from the last Set_Appserver call, which InicializaServer reuses.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Sends the update delta to the service. A null result becomes DBNull.Value so the COM
        /// caller receives a variant null. After a lost connection or a timeout it rebuilds the
        /// channel, logs in again and sends the same delta once more.
        /// </summary>
        public Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out
        int ErrorCount, ref Object OwnerData)
        {
            try
            {
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? System.DBNull.Value;
                
            }
            catch (FaultException e)
            {
                // A fault raised by the service keeps only its message. The branches below put the
                // exception's full type name in front of the text.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                
                    //Esto es util regeneramos el canal para que reconnecte.
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? System.DBNull.Value;

            }
            catch (TimeoutException)
            {
                
                    //Esto es util regeneramos el canal para que reconnecte.
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? System.DBNull.Value;

            }
            catch (Exception e)
            {
                // This branch also catches the NullReferenceException raised when Set_Appserver
                // never ran. The type name and message are joined with no separator, for example
                // "System.InvalidCastException" followed directly by the message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
                
            
        }

        public Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,
        string CommandText, ref Object Params, ref Object OwnerData)
        {
                // Reshapes the COM arguments before sending them: a null command becomes an empty
                // string, and Params always reaches the service as an object[].
                if (CommandText == null)
                {
                    CommandText = "";
                }

                // DBNull becomes an empty string, which the else branch below then wraps, so the
                // service receives the array {""}.
                if (Params is DBNull)
                {
                    Params = "";
                }
                
                object[] conversionParams;
                // An array is passed on as it is. Any other value, for example 5, is wrapped as
                // the one-element array {5}.
                if (Params is object[] && !(Params is DBNull))
                    conversionParams = (object[])Params;
                else
                { 
                    conversionParams = new object[1]; 
                    conversionParams[0] = Params;
                }
             
                try
                {
                    System.Object registros = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,CommandText,ref conversionParams,ref OwnerData);
                    // Params is reset to an empty string after each call, retries included.
                    // Whatever the service writes back into conversionParams therefore never
                    // reaches the COM caller.
                    Params = "";
                    return registros;

                    
                }
                catch (FaultException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
                catch (CommunicationException)
                {
                        // Retries resend the conversionParams array that was already reshaped, so
                        // the arguments do not need reshaping again.
                        InicializaServer();
                        System.Object registros = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref conversionParams, ref OwnerData);
                        Params = "";
                        return registros;
                   
                }
                catch (TimeoutException)
                {
                        //Esto es util regeneramos el canal para que reconnecte.
                        InicializaServer();
                        System.Object registros = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,CommandText, ref conversionParams, ref OwnerData);
                        Params = "";
                        return registros;

                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
                }
            
        }

        public Object AS_DataRequest(string ProviderName, Object Data)
        {
           

                // Data must be DBNull or an object[]. The cast runs before the try, so any other
                // value fails with InvalidCastException and not with a COMException. DBNull is
                // sent as {""}.
                object[] conversionParams;
                if (!(Data is DBNull))
                    conversionParams = (object[])Data;
                else
                { 
                    conversionParams = new object[1]; 
                    conversionParams[0] = "";
                }
            
            try
            {
                return com.AS_DataRequest(ProviderName, conversionParams);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
               
                    //Esto es util regeneramos el canal para que reconnecte.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, conversionParams);
              

            }
            catch (TimeoutException e)
            {

                // Unlike a communication error, a timeout here is not retried. The caller gets the
                // inactivity text, MensajeInactividad.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel and asks once more after a lost connection. A timeout is not
        /// retried and is reported with the inactivity text.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();

            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
              
                    //Esto es util regeneramos el canal para que reconnecte.
                InicializaServer();
                return com.AS_GetProviderNames();
                

            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Handles errors the same way as AS_GetProviderNames. OwnerData is passed by reference, so
        /// it carries back whatever the service sets.
        /// </summary>
        public Object AS_GetParams(string ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
               
                    //Esto es util regeneramos el canal para que reconnecte.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
               

            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row and OwnerData go to the service unchanged. A lost connection is retried once after a
        /// reconnect, and a timeout reports the inactivity text.
        /// </summary>
        public Object AS_RowRequest(string ProviderName, Object Row, int RequestType,
        ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
               
                    //Esto es util regeneramos el canal para que reconnecte.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);



            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other IAppServer calls here, a lost connection is not retried: its message is
        /// passed on as a COMException. Params and OwnerData return through ref.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Logs in on the current channel and returns the service's result code along with its
        /// output array and error text.
        /// </summary>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, even when the login then fails, so a later reconnect
                // replays exactly this input.
                g_data_in = p_data_in;
                object[] auxStDatosOut;

                // p_data_in must hold an object[]. A wrong type fails the cast inside the try and
                // reaches the last catch as a COMException.
                int IProgramLogin = com.ProgramLogin((object[])p_data_in, out auxStDatosOut, out p_txtError);
                p_data_out = auxStDatosOut;
                
                return IProgramLogin;

            }
            catch (FaultException e)
            {

                throw new System.Runtime.InteropServices.COMException(e.Message);

            }
            catch (CommunicationException e)
            {
                // A lost connection or timeout does not throw. The caller gets 0, with p_data_out
                // set to the int 0 and the error text, and InicializaServer detects exactly this
                // shape.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out Object pDataOUT)
        {
            object[] objPDataIn;
            // DBNull input is sent as the one-element array {""}. Any other input must be an
            // object[], because this cast runs before the try and a failure is not wrapped.
            if (pDataIN is DBNull)
            {
                objPDataIn = new object[1];
                objPDataIn[0] = "";
                
            }
            else
            {
                objPDataIn = (object[])pDataIN;
            }

            try
            {
                object[] auxDataOut;

                int IGeneric = com.Generic(objPDataIn, out auxDataOut);
                pDataOUT = auxDataOut;
                return IGeneric;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// Returns the service's date and time. From here on, error texts join the type name and
        /// message with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                 throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (TimeoutException e)
            {
                 throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends the program code to the service. There is no retry: a lost connection or timeout
        /// is reported as inactivity.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                 com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]. The cast sits inside the try, so a wrong type arrives
        /// as a COMException naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams,
        string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                object[] auxDataOut;

                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out auxDataOut);
                // pDataOUT is assigned only after the service call returns normally.
                pDataOUT = auxDataOut;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's int result unchanged. pDataIN must be an object[], and failures
        /// are not retried.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends pDataIN to the service as an object[]. There is no reconnect, so after a lost
        /// connection the caller gets the inactivity text.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {

            try
            {
                com.AsignaEmpresa((object[])pDataIN);

            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's int result, output array and error text. Like AS_ApplyUpdates and
        /// AS_GetRecords, it reconnects and repeats the request once after both a lost connection
        /// and a timeout.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out Object pDataOUT, out string pStError)
        {
            try
            {
                 object[] auxDataOut;
                 int IEjecutarSQL = com.EjecutarSQL((object[])pDataIN, out auxDataOut, out pStError);
                 pDataOUT = auxDataOut;
                 return IEjecutarSQL;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
               
                    //Esto es util regeneramos el canal para que reconnecte.
                InicializaServer();
                object[] auxDataOut;
                // The repeat casts pDataIN again, and pStError receives the error text of this
                // second call.
                int IEjecutarSQL = com.EjecutarSQL((object[])pDataIN, out auxDataOut, out pStError);
                pDataOUT = auxDataOut;
                return IEjecutarSQL;



            }
            catch (TimeoutException)
            {
               
                    //Esto es util regeneramos el canal para que reconnecte.
                InicializaServer();
                object[] auxDataOut;
                int IEjecutarSQL = com.EjecutarSQL((object[])pDataIN, out auxDataOut, out pStError);
                pDataOUT = auxDataOut;
                return IEjecutarSQL;
                

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
                
           
        }

        /*Invocacion automatica del connecttoserver en caso de error de coneccion.*/
        private void InicializaServer()
        {
            // The channel is rebuilt from the saved host and port before the login runs. The
            // contract requires a session, so the login must be sent on the new channel. An
            // earlier Set_Appserver and ProgramLogin must have stored these values.
            Set_Appserver(g_host, g_port);
           
            // A login result of 1 is treated as failure and raised with the service's error text.
            // ProgramLogin also returns 0 on communication errors or timeouts, but then with
            // p_data_out set to 0 and the error text, so that is raised as well.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
            {
                    // Thrown from inside the caller's catch block, so the original call is not
                    // repeated and the caller sees only the login error text.
                    throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }

        }


        /// <summary>
        /// Saves the endpoint arguments for later reconnects and replaces the current channel. The
        /// old channel is aborted, as its connection may already be broken.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            // Stored before the channel is built, so InicializaServer can later rebuild the same
            // endpoint.
            g_host = host;
            g_port = port;
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }

            // The channel is used as IKBiDatmaWCF for calls and, through casts, as IClientChannel
            // for Abort, Close and State.
            com = new ServiceWrapper<IKBiDatmaWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            // Does nothing if Set_Appserver never ran. A faulted channel is aborted because WCF
            // throws on Close in that state. Any other channel is closed normally.
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    (((IClientChannel)com)).Abort();
                }
                else
                {
                    (((IClientChannel)com)).Close();
                }
            }

        }

        
        
    }
}
