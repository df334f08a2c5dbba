/*
 * Exposes a COM class that forwards each call to a sessionful WCF channel typed by IKNmIctelWCF
 * and turns WCF failures into COMException. Set_Appserver must run first to create the channel,
 * and ProgramLogin records its input so InicializaServer can later rebuild the channel and log in
 * again with the same values. AS_ApplyUpdates, AS_GetRecords, AS_DataRequest, AS_GetProviderNames,
 * AS_GetParams, AS_RowRequest and EjecutarSQL reconnect and retry once when the connection is
 * lost. The other methods report the error without retrying. Values arriving from COM as DBNull or
 * as non-array objects are turned into object arrays where the contract expects them, and Dispose
 * closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmIctelBD.ServiceReference;
using KactusDiscovery;
using Midas;

namespace KNmIctelBD
{
    /// <summary>
    /// AutoDual gives COM callers a dual class interface for both early and late binding. The
    /// ProgId is the name COM clients use to create the object, and the GUID identifies the class
    /// in the registry.
    /// </summary>
    [ComVisible(true)]
    [Guid("D904DE6F-6F8A-442F-B8CC-94161BC5E9DB")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmIctelBD.KNmIctel")]
    public class KNmIctel:IKNmIctel, IAppServer, IDisposable
    {
        #region Variables

        /// <summary>
        /// Stays null until Set_Appserver runs, and each reconnect replaces it, so later calls use
        /// the new session.
        /// </summary>
        private IKNmIctelWCF com;
        /// <summary>
        /// Last input given to ProgramLogin, which InicializaServer replays to log in again after a
        /// reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Used only to receive the outputs of the replayed login. InicializaServer uses g_Txterror
        /// as the exception text when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The last two arguments given to Set_Appserver, which InicializaServer reuses to rebuild
        /// the channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Spanish text asking the user to log in again because the inactivity time was exceeded.
        /// It is appended to the exception type name on timeouts and, in most interface methods, on
        /// a lost connection.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #endregion


        #region Metodos de Iappserver
        /// <summary>
        /// Retries once after a communication failure. A timeout is reported and not retried, since
        /// the server may already have applied the delta. The second call runs inside the catch
        /// block, so a failure there reaches the COM caller as the raw exception and is not wrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var value = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is swapped for DBNull.Value so COM receives a null variant rather
                // than an empty one.
                if (value == null)
                    return DBNull.Value;
                else
                    return value;
            }
            catch (FaultException ex)
            {
                // A FaultException carries the server's own error, so only its message is passed
                // on, without the type name.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var value = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (value == null)
                    return DBNull.Value;
                else
                    return value;
            }
            catch (TimeoutException ex)
            {
                // The type name and text are joined with no separator, giving for example
                // "System.TimeoutExceptionEl tiempo de inactividad…".
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The contract takes Params as ref object[], so the COM value is first normalised into an
        /// array. For example, DBNull becomes "" and then {""}, 5 becomes {5}, null becomes {null},
        /// and an object[] such as {"a", 2} passes through unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null) 
                CommandText ="";
            if (Params is DBNull)
                Params = "";
               
            object[] obj;
            
            if(Params is object[] && Params is DBNull==false)
                obj=(object[])Params;
            else
            {
            obj = new object[1];
            obj[0] = Params;
            }

            try
            {
                var value = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,  ref obj, ref OwnerData);
                // After a successful call the caller's Params is set to an empty string. Any array
                // the service returns through obj stays local and is not copied back.
                Params = "";              
                return value;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var value = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,  ref obj, ref OwnerData);
                Params = "";
                return value;
            }
            catch (TimeoutException)
            {
                // Unlike the other methods, a timeout here is also retried after a reconnect. The
                // second call runs inside the catch block, so if it fails the exception reaches
                // COM unwrapped.
                InicializaServer();
                var value = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,  ref obj, ref OwnerData);
                Params = "";
                return value;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// DBNull becomes {""}. Any other value is cast to object[] before the try block, so a
        /// non-array input throws InvalidCastException straight to the caller without a
        /// COMException wrapper.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] obj;
            if (Data is DBNull == false)
                obj = (object[])Data;
            else
            {
                obj = new object[1];
                obj[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, obj);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, obj);
            }
            catch (TimeoutException ex)
            {
                // Unlike AS_GetRecords, a timeout here gets no retry and is reported with the
                // inactivity message.
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Passes its arguments straight through with no conversion. It follows the same pattern as
        /// AS_GetParams and AS_RowRequest: one reconnect and retry on a lost connection, and the
        /// inactivity message on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by ref, so any value the server sets returns to the COM
                // caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The only AS_ method with no reconnect. A lost connection comes back as a COMException
        /// carrying just the exception message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);                            
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);                
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);                
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }
        #endregion


        #region Metodos de la interfaz
        /// <summary>
        /// The input is stored before the cast so InicializaServer can replay exactly what the
        /// caller sent. Because the cast is inside try, a non-array input becomes a COMException
        /// holding only the cast error's message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;

                object[] arreglo = (object[])p_data_in;

                object[] pDataOut;
                var value= com.ProgramLogin(arreglo, out pDataOut, out p_txtError);
                p_data_out = pDataOut;
                return value;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A lost connection or timeout does not throw here. It returns 0 with the error
                // text and a boxed int 0 in p_data_out instead of an array. InicializaServer
                // throws only on 1, so a replayed login that ends on these paths lets the retry go
                // ahead on the new channel.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull becomes {""}. Any other input is cast outside the try block, so a non-array value
        /// throws InvalidCastException unwrapped.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arreglo;
            if (pDataIN is DBNull)
            {
                arreglo = new object[1];
                arreglo[0] = "";
            }
            else
                arreglo = (object[])pDataIN;

            try
            {
                object[] pDataOut;
                var value = com.Generic(arreglo, out pDataOut);
                pDataOUT = pDataOut;
                return value;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No retry here. A lost connection is reported with the inactivity message, the
                // same as a timeout.
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// From here on, messages put two spaces between the type name and the text, for example
        /// "System.TimeoutException  El tiempo…". A COM client that parses these texts must accept
        /// both forms.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {

                // The cast is inside try, so a non-array pArrPrograma comes back as a COMException
                // starting "System.InvalidCastException  ".
                object[] arreglo = (object[])pArrPrograma;
                object[] pdata;
                com.BuscarPathProgramaArreglo(arreglo, pStParams, pStTipUsua, pStCodUsua, out pdata);
                pDataOUT = pdata;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged. Errors are mapped as in
        /// BuscarPathProgramaArreglo, with no retry.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arreglo = (object[])pDataIN;

                return com.GenerarRMT(arreglo);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arreglo = (object[])pDataIN;

                // The service returns nothing. A failure surfaces only as a COMException built the
                // same way as in the neighbouring methods.
                com.AsignaEmpresa(arreglo);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The only interface method that reconnects and retries once on a lost connection. A timeout
        /// is reported and not retried, since the server may already have run the SQL. The input
        /// cast is repeated because the first one is scoped to the try block.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
          try
          {
            object[] arreglo = (object[])pDataIN;
            object[] array;
            var value = com.EjecutarSQL(arreglo, out array, out pStError);
            pDataOUT = array;
            return value;
          }
          catch (FaultException ex)
          {
            throw new COMException(ex.Message);
          }
          catch (CommunicationException)
          {
            // InicializaServer can itself throw a COMException carrying the login error text when
            // the replayed login returns 1. Raised inside this catch, that exception reaches the
            // caller directly and no retry happens.
            InicializaServer();
            object[] arreglo = (object[])pDataIN;
            object[] array;
            var value = com.EjecutarSQL(arreglo, out array, out pStError);
            pDataOUT = array;
            return value;
          }
          catch (TimeoutException ex)
          {
            throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
          }
          catch (Exception ex)
          {
            throw new COMException(ex.GetType().FullName + "  " + ex.Message);
          }
        }

        /// <summary>
        /// procesar and progreso have the same shape: cast the input, call the service, copy the
        /// output array and return code, with no retry on any failure.
        /// </summary>
        public int procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] arreglo = (object[])pDataIn;

                object[] pdata;

                var value = com.procesar(arreglo, out pdata, out pStError);

                pDataOut = pdata;

                return value;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {

                object[] arreglo = (object[])pDataIn;

                object[] pdata;

                var value = com.progreso(arreglo, out pdata, out pStError);

                pDataOut = pdata;

                return value;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion


        #region Metodos del objeto

        /// <summary>
        /// Does nothing, so com stays null until Set_Appserver runs. A forwarded call made before
        /// then fails with NullReferenceException, which the general catch turns into a
        /// COMException.
        /// </summary>
        public KNmIctel()
        {
          
        }

        /// <summary>
        /// Set_Appserver runs first because the contract requires a session, and a fresh channel
        /// needs a new login. The login is then replayed from the saved fields. If ProgramLogin has
        /// never run, g_data_in is still null and the replay sends a null array.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // A return code of 1 is treated as a failed login and raised with the server's error
            // text.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        } 
        #endregion


        #region Web Services


        /// <summary>
        /// Replaces com, aborting the previous channel so that its server session is released.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
          // The values are saved before the channel is built, so InicializaServer can rebuild with
          // the same arguments.
          g_valueA = valueA;
          g_valueB = valueB;
          if (com != null)
            ((IClientChannel)com).Abort();
          // The cast to IClientChannel, here and in Dispose, relies on the WCF channel proxy
          // implementing that interface.
          com = new ServiceWrapper<IKNmIctelWCF>(valueA, valueB).Channel;
        }



        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// A faulted channel is aborted because Close would throw. Any other channel is closed so
        /// its session ends normally. com keeps its reference after disposal.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }

        }
        #endregion
    }
}
