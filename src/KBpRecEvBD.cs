/*
 * Wraps a WCF service channel as a COM object, so that COM clients can call data-provider and
 * utility operations on a remote server. Each public method casts or normalizes the COM variants
 * it receives into the object[] shapes the contract expects, forwards the call over the shared
 * channel, and turns failures into COMException. Set_Appserver must run first because it builds
 * the channel and stores the endpoint values. ProgramLogin then stores its input. After a
 * CommunicationException, some methods call InicializaServer, which uses that saved state to
 * rebuild the channel, log in again and retry the call once. Dispose releases the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KBpRecEvBD.ServiceReference;
using KactusDiscovery;

namespace KBpRecEvBD
{
    /// <summary>
    /// Clase KBpRecEvBD que expone KBpRecEv (KBCntCapitalHumano) en WCF
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("5D52BFA4-B68A-4BAB-BD81-6F8F7652C2E3")]
    [ProgId("KBpRecEvBD.KBpRecEv")]
    public class KBpRecEv : IKBpRecEv, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Leaves the channel null. Until Set_Appserver runs, every call hits a
        /// NullReferenceException, which the general catch turns into a COMException whose text
        /// starts with that type name.
        /// </summary>
        public KBpRecEv()
        {
        }

        /// <summary>
        /// Appended directly to an exception type name for timeouts and some communication errors.
        /// For example, "System.TimeoutException" plus this text gives "System.TimeoutExceptionEl
        /// tiempo…" where no separator is used, and the type name, two spaces and this text in the
        /// methods that insert "  ".
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";  
        /// <summary>
        /// On CommunicationException the channel is rebuilt, the login is replayed and the delta is
        /// sent once more. An exception thrown during that retry is not handled by the later catch
        /// clauses, so it leaves the method as raised.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object data_out;
            try
            {
                //Obtener datos de la capa de servicio
                data_out = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                //Acción cuando es nulo: nada, retorna DBNull
                if (data_out == null)
                {
                    // A null reference reaches COM as an Empty variant, while DBNull.Value
                    // marshals as a Null variant, which is what the caller gets when the server
                    // returns nothing.
                    return DBNull.Value;
                }
                else
                {
                    return data_out;
                }
            }
            catch (FaultException e)
            {
                // A FaultException carries the server-side error, so only its text is passed on,
                // without the type name.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Throws COMException itself if the replayed login returns 0, in which case the
                // update is not sent again.
                InicializaServer();
                //Obtener datos de la capa de servicio
                data_out = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                //Acción cuando es nulo: nada, retorna DBNull
                if (data_out == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return data_out;
                }
            }
            catch (TimeoutException e)
            {
                //El servidor pudo aplicar el delta: no se envía de nuevo
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message); 
            }

        }
        
        /// <summary>
        /// Normalizes the COM arguments before the call. A null CommandText becomes "", and a
        /// DBNull Params becomes "". Any non-array Params is then wrapped in a one-element array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            //Si CommandText es null, string.Empty
            if (CommandText == null)
                CommandText =  string.Empty;

            //Si Params es DBNull, string.Empty
            if (Params is DBNull)
                Params = string.Empty;

            //Crear parámetros para suplir los parametros esperados por la lgoica
            object[] pParams;

            // An array from the client is passed to the contract as is.
            if (Params is object[])
            {
                pParams = (object[])Params;
            }
            else
            { 
                // For example, Params = 5 becomes { 5 }, and Params = DBNull becomes { "" }.
                pParams = new object[1];
                pParams[0] = Params;
            }

            object data_out;
            try
            {
                //Obtener datos de la capa de servicio
                data_out = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);

                //Limpiar los parámetros
                Params = string.Empty;

                // Params was reset to string.Empty just before this return, so the caller's ref
                // Params gets "" and not the values the server wrote into pParams.
                return data_out;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                //Obtener datos de la capa de servicio
                data_out = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);

                //Limpiar los parámetros
                Params = string.Empty;

                return data_out;
            }
            catch (TimeoutException)
            {
                // Unlike the update and request methods, a timeout here also reconnects, logs in
                // again and repeats the read once.
                InicializaServer();

                //Obtener datos de la capa de servicio
                data_out = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);

                //Limpiar los parámetros
                Params = string.Empty;

                return data_out; 
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + e.Message);

            }

        }

        /// <summary>
        /// Data that is not DBNull must already be an object[]. DBNull becomes { "" }.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            //Si Data es DBNull, crear un arreglo con un elemento en blanco
            object[] pData;
            if (! (Data is DBNull) )
            {
                // This cast runs before the try, so an InvalidCastException for a non-array Data
                // is not converted to COMException. A null Data passes through as a null array.
                pData = (object[])Data;
            }
            else
            {
                pData = new object[1];
                pData[0] = string.Empty;
            }

            try
            {
                return com.AS_DataRequest(ProviderName, pData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                // This is the single retry after reconnecting. A second failure is not caught by
                // the clauses below.
                return com.AS_DataRequest(ProviderName, pData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + e.Message);

            }

        }

        public object AS_GetProviderNames()
        {

            try
            {
                // Takes no arguments, so after a reconnect the call is simply repeated.
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + e.Message);

            }

        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {

            try
            {
                // OwnerData travels by ref, so the retry sends whatever value the first attempt
                // left in it.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + e.Message);

            }

        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is passed without conversion. Only OwnerData comes back by ref.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message); 
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + e.Message);

            }

        }

        /// <summary>
        /// Unlike the other AS_ methods, a CommunicationException is not retried here. Only its
        /// text is raised, without the type name.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + e.Message);

            }

        }
        #region Servicios Componente
        //Login
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            // The input is stored before the cast and the call, so even a failed or malformed
            // login replaces what InicializaServer will replay later. A non-array input throws
            // InvalidCastException, which the general catch raises as COMException.
            try
            {
                //Reservar data_in
                g_data_in = p_data_in;
                object[] myParams = (object[])p_data_in;

                object[] pData_out;

                //Obtener datos de la capa de servicio
                int pBlRetorno = com.ProgramLogin(myParams, out pData_out, out p_txtError);
                p_data_out = pData_out;
                return pBlRetorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Connection and timeout failures are not raised. The method returns 0 with the
                // error text and sets p_data_out to 0, so callers must check the return value.
                // InicializaServer relies on this and raises the text itself.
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

                throw new COMException(e.Message);

            }
        }

        /// <summary>
        /// Accepts DBNull as "no arguments" and sends { "" }. Any other value must be an object[].
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] xParams;

            // This conversion sits outside the try, so a failed cast is not converted to
            // COMException.
            if (pDataIN is DBNull)
            {
                xParams = new object[1];
                xParams[0] = string.Empty;
            }
            else
            {
                xParams = (object[])pDataIN;
            }

            try
            {

                object[] pData_Out;

                //Obtener datos de la capa de servicio
                int pBlRetorno = com.Generic(xParams, out pData_Out);

                //Dar retorno al cliente
                pDataOUT = pData_Out;

                return pBlRetorno;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A communication failure reports the inactivity message and does not reconnect,
                // so the client has to log in again on its own.
                throw new COMException(e.GetType().FullName  + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName  + e.Message);

            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the server's DateTime. No reconnect is tried for any failure.
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // The type name and the message are separated by two spaces here, unlike the AS_
                // methods.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + "  " + e.Message);

            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Fire-and-forget in effect: nothing comes back except an exception.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + "  " + e.Message);

            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {

                // The cast is inside the try, so a non-array argument becomes a COMException with
                // its type name and "  ".
                object[] p_Programas = (object[])pArrPrograma;
                object[] pData_Out;

                com.BuscarPathProgramaArreglo(p_Programas, pStParams, pStTipUsua, pStCodUsua, out pData_Out);

                //Dar retorno al cliente
                pDataOUT = pData_Out;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + "  " + e.Message);

            }
        }

        public int GenerarRMT(object pDataIN)
        {


            try
            {
                // The return value comes straight from the server. This wrapper gives 0 no special
                // meaning.
                object[] xParams = (object[])pDataIN;

                //Obtener datos de la capa de servicio
                return com.GenerarRMT(xParams);
            }


            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + "  " + e.Message);

            }

        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Like GenerarRMT, the array cast failure is reported as COMException.
                object[] xParams = (object[])pDataIN;

                com.AsignaEmpresa(xParams); 
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        
          /// <summary>
          /// After a CommunicationException the channel is rebuilt, the login is replayed and the
          /// statement is sent again. A timeout is raised without a retry.
          /// </summary>
          public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
          {
              try
              {
                  object[] xParams = (object[])pDataIN;
                  object[] pData_Out;

                  //Obtener datos de la capa de servicio
                  int pBlRetorno = com.EjecutarSQL(xParams, out pData_Out, out pStError);

                  //Dar retorno al cliente
                  pDataOUT = pData_Out;

                  return pBlRetorno;
              }

              catch (FaultException e)
              {
                  throw new COMException(e.Message);
              }
              catch (CommunicationException)
              {
                  InicializaServer();

                  // The cast is repeated because xParams and pData_Out are scoped to the try
                  // block.
                  object[] xParams = (object[])pDataIN;
                  object[] pData_Out;

                  //Obtener datos de la capa de servicio
                  int pBlRetorno = com.EjecutarSQL(xParams, out pData_Out, out pStError);

                  //Dar retorno al cliente
                  pDataOUT = pData_Out;

                  return pBlRetorno;
              }
              catch (TimeoutException e)
              {
                  //El servidor pudo ejecutar la sentencia: no se ejecuta de nuevo
                  throw new COMException(e.GetType().FullName + "  " + Message);
              }
              catch (Exception e)
              {
                  throw new COMException(e.GetType().FullName + "  " + e.Message);

              }
          } 
        #endregion

        #region Internos Componente
        /// <summary>
        /// Rebuilds the channel from the endpoint values saved by Set_Appserver, then replays the
        /// last ProgramLogin input. The contract requires a session, so a new channel starts a new
        /// server session with no user, and the login must run again before the call is retried. A
        /// return of 0 is a failed login and is raised as a COMException carrying the server's
        /// text. This works only after both Set_Appserver and ProgramLogin have run once
        /// on this instance.
        /// </summary>
        private void InicializaServer()
        {

            // The channel has to be replaced before the login, because the replayed ProgramLogin
            // goes over com. If Set_Appserver never ran, both values are null and what
            // ServiceWrapper does with them decides the outcome.
            Set_Appserver(g_valueA, g_valueB);

            // For example, if the server refuses the saved credentials and returns 0 with "usuario
            // inválido", that text becomes the COMException message and the pending call is
            // dropped. A connection failure during the replay also returns 0, with the WCF message
            // as text.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 0)
            {
                throw new COMException(g_Txterror);
            }
        }
        #endregion

        #region Conexión
        /// <summary>
        /// The one channel shared by every call on this instance. It is replaced only by
        /// Set_Appserver and released by Dispose.
        /// </summary>
        private IKBpRecEvWCF com;

        /// <summary>
        /// The last ProgramLogin input, kept so that InicializaServer can repeat the login on a new
        /// session.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// These receive the replayed login's outputs. Only g_Txterror is read, to build the
        /// exception message.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint values from the last Set_Appserver call, reused when rebuilding the channel.
        /// </summary>
        string g_valueA;
        string g_valueB;
        
        public void Set_Appserver(string valueA, string valueB)
        {
            //Obtener los valores reales
            g_valueA = valueA;
            // They are stored before the channel is built, so a later InicializaServer reuses
            // exactly these values. The old channel is aborted rather than closed, which drops it
            // at once whatever its state, and then the new one replaces it.
            g_valueB = valueB;

            //Descartar el canal anterior
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }

            //Configurar
            com = new ServiceWrapper<IKBpRecEvWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        
        /// <summary>
        /// Does nothing when Set_Appserver never ran. The channel is not set to null afterwards.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
                // A healthy channel is closed normally, letting the session end on the server.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Interfaz que será expuesta a COM
    /// </summary>
    [ComVisible(true)]
    [Guid("60A9F503-38B6-4907-ABA4-6B74BA0CF8AA")]
    public interface IKBpRecEv
    {
        /// <summary>
        /// Gives the COM interface for endpoint setup, which must come before any other call. The
        /// utility methods follow.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        #region Firmas servicios Utilitarios
        /// <summary>
        /// Its input is also kept by the implementation for automatic re-login after a connection
        /// loss.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);   
        void AsignaEmpresa(object pDataIN);
        /// <summary>
        /// pStError carries the server's error text alongside the numeric result.
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        #endregion
    }
}
