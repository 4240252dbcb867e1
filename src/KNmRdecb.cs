/*
 * Exposes a COM-visible object that forwards calls from COM clients to a session-based WCF service
 * held in the channel field com. It handles the Midas IAppServer provider calls and a set of
 * custom operations. Each method converts the incoming variant arguments to the object[] shapes
 * the service contract expects and turns WCF exceptions into COMException. Set_Appserver must run
 * before any other call, because com stays null until then; a call made earlier fails inside its
 * try block and reaches the caller as a COMException. Several methods react to a broken or
 * timed-out channel by calling InicializaServer, which rebuilds the channel and replays the last
 * ProgramLogin input, and then retry the call once. Dispose closes the channel when the client is
 * finished.
 */
using KactusDiscovery;
using KNmRdecbBD.ServiceReference;
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmRdecbBD
{
    #region Interface: IServiceBridge

    /// <summary>
    /// COM interface for the custom operations; parameters typed object are variants, and the class
    /// casts them to object[] before forwarding, so callers must pass arrays unless a method says
    /// otherwise.
    /// </summary>
    [Guid("DEC11BA3-E00E-465E-8C7E-CFDD6CFF1897")]
    [ComVisible(true)]
    public interface IServiceBridge
    {
        /// <summary>
        /// Must be called first: it creates the channel every other member uses and saves the
        /// address and name that reconnects reuse.
        /// </summary>
        void Set_Appserver(String serverAddress, String serviceName);

        /// <summary>
        /// A result of 1 is the failure code that InicializaServer checks for when it replays this
        /// login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError);
        int procesar(object pDataIn, out object pDataOut, out String pStError);
        int progreso(object pDataIn, out object pDataOut, out string pStError);
    }

    #endregion

    #region Class: KNmRdecb

    /// <summary>
    /// AutoDual gives COM clients a dual class interface over all public members, so the IAppServer
    /// methods are reachable alongside the IServiceBridge ones.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("BF8FFA32-38E5-4882-B373-FE8157D52E5F")]
    [ComVisible(true)]
    [ProgId("KNmRdecbBD.KNmRdecb")]
    public class KNmRdecb : IServiceBridge, IAppServer, IDisposable
    {
        #region Class Variables

        /// <summary>
        /// User-facing text appended after the exception type name when a timeout or broken channel
        /// is reported, e.g. "System.TimeoutException" followed by this text, with two spaces
        /// between them in the later methods.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Proxy channel to the service; replaced by Set_Appserver and cast to IClientChannel for
        /// Abort, Close and state checks.
        /// </summary>
        private IKNmRdecbWCF com;
        /// <summary>
        /// Last login input and output; g_data_in is what InicializaServer sends again, so it only
        /// holds useful data after ProgramLogin has run once.
        /// </summary>
        private Object g_data_in, g_data_out;
        /// <summary>
        /// Error text from the most recent login, used as the COMException message when a replayed
        /// login returns 1.
        /// </summary>
        private String g_Txterror;
        /// <summary>
        /// Kept so InicializaServer can rebuild the channel without the caller supplying the
        /// endpoint again.
        /// </summary>
        private string g_serverAddress;
        private string g_serviceName;

        /// <summary>
        /// Rebuilds the channel from the saved endpoint, then logs in again with the saved input,
        /// so the new session is in the same state as the one that was lost.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_serverAddress, g_serviceName);
            // Passing the fields as out arguments overwrites g_data_out and g_Txterror with the
            // new login's results.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        #endregion

        #region Constructor and Destructor

        public KNmRdecb()
        {
        }

        #endregion

        #region General Members

        public void Set_Appserver(String serverAddress, String serviceName)
        {
            g_serverAddress = serverAddress;
            g_serviceName = serviceName;
            // The earlier channel is aborted before it is replaced, so its session is not left
            // open. Reconnect relies on g_serverAddress and g_serviceName being saved above.
            if (com != null) ((IClientChannel)com).Abort();
            // The channel object must implement IClientChannel, since Abort here and Dispose cast
            // it to that interface.
            com = new ServiceWrapper<IKNmRdecbWCF>(serverAddress, serviceName).Channel;
        }

        #endregion

        #region Midas Methods

        public Object AS_ApplyUpdates(String ProviderName, Object Delta, Int32 MaxErrors,
                                               out Int32 ErrorCount, ref Object OwnerData)
        {
            try
            {
                // Reconnect-and-retry pattern: CommunicationException and TimeoutException lead to
                // InicializaServer and one repeated call; the retry runs inside the catch block,
                // so an exception from it is not handled by the later catch clauses.
                Object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null object would reach COM as an Empty variant; DBNull.Value marshals as a
                // Null variant instead.
                return (resultado == null) ? DBNull.Value : resultado;
            }
            catch (FaultException fault)
            {
                // Service faults carry a message meant for the user, so only that message is
                // passed on, without the type name prefix.
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (resultado == null) ? DBNull.Value : resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (resultado == null) ? DBNull.Value : resultado;
            }
            catch (Exception ex)
            {
                // Any other exception is reported as its full type name directly followed by its
                // message, with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_GetRecords(String ProviderName, Int32 Count, out Int32 RecsOut,
                                             Int32 Options, String CommandText, ref Object Params,
                                             ref Object OwnerData)
        {
            // The contract takes a string, so a missing command becomes an empty one.
            if (CommandText == null) CommandText = "";
            // A COM Null is replaced by an empty string, which the else branch then wraps; e.g.
            // DBNull gives {""}.
            if (Params is DBNull) Params = "";
            object[] parametros;

            // An array is passed through unchanged; any single value is wrapped, e.g. Params = 5
            // becomes {5}.
            if ((Params is object[]) && !(Params is DBNull))
            {
                parametros = (object[])Params;
            }
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }

            try
            {
                Object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // Params is reset after the call, and the array updated through ref parametros is
                // not copied back to the caller.
                Params = "";
                return resultado;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_DataRequest(String ProviderName, Object Data)
        {
            Object[] parametros;
            // Null data becomes a one-element array holding an empty string.
            if (Data is DBNull)
            {
                parametros = new object[1];
                parametros[0] = "";
            }
            else parametros = (object[])Data;

            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // Only a broken channel is retried here; a timeout falls to the next clause and is
                // reported with the inactivity text.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // Same single reconnect-and-retry on a broken channel as AS_DataRequest; timeouts
                // are not retried.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_GetParams(String ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the request; OwnerData is still the reference passed in
                // by the caller.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_RowRequest(String ProviderName, Object Row, Int32 RequestType,
                                             ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the row request once on a broken channel.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(String ProviderName, String CommandText, ref Object Params,
                                        ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException CommEx) 	//No InicializaServer()							  
            {
                // A broken channel is reported with only its message and is not rebuilt by this
                // method.
                throw new COMException(CommEx.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        #region Method: Login

        /// <summary>
        /// Metodo para ejecutar el procedimiento Login que inicializa el servidor de aplicaciones
        /// </summary>
        /// <returns>Retorna 1 si se produjo un error .Retorna 0 si es exitoso </returns>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
        {
            try
            {
                g_data_in = p_data_in; //Lo manda a un oobjeto de la clase para inicializar el servidor
                // The login input must be an object[]; anything else raises InvalidCastException,
                // which the last clause wraps with its message only.
                object[] arrPar = (object[])p_data_in;
                object[] tmp;
                int response = com.ProgramLogin(arrPar, out tmp, out p_txtError);
                p_data_out = tmp;
                // Stored so the latest login output is kept with the instance.
                g_data_out = p_data_out;
                return response;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException e)
            {
                // Communication failure and timeout return 0 with the exception text in
                // p_txtError, so InicializaServer does not throw for them and goes on to the
                // retried call.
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
            catch (Exception ex)
            {
                // Unlike most methods, the wrapped message here has no type name prefix.
                throw new COMException(ex.Message);
            }

        }

        #endregion

        #region Method: Genéricos

        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            object[] arrPar;
            // Null input becomes {""}; any other value must already be an object[], and this cast
            // happens before the try block.
            if (pDataIN is DBNull)
            {
                arrPar = new object[1];
                arrPar[0] = "";
            }
            else
                arrPar = (object[])pDataIN;

            try
            {
                object[] tmp;
                int response = com.Generic(arrPar, out tmp);
                pDataOUT = tmp;
                return response;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException CommEx)
            {
                // No reconnect here: a broken channel is reported to the caller with the
                // inactivity text.
                throw new COMException(CommEx.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        #region Method: BuscarFechaServidor

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the server's date and time as DateTime; no retry on any failure.
                return com.BuscarFechaServidor();
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException CommEx)
            {
                // From here on, the type name and the message are separated by two spaces.
                throw new COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        #endregion

        #region Method: ActualizarSalidas

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Sends the code as given; a null string is passed straight to the service.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        #endregion

        #region Method: BuscarPathProgramaArreglo

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams
                , string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try block, so a non-array argument is reported as
                // "System.InvalidCastException" followed by two spaces and its message.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] tmp;
                // The service fills tmp, which becomes the caller's out variant.
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out tmp);
                pDataOUT = tmp;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
        #endregion

        #region Method: GenerarRMT

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                object[] arrPar = (object[])pDataIN;
                // The service's integer result is returned unchanged; only failures are
                // translated.
                return com.GenerarRMT(arrPar);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        #endregion

        #region Method: AsignaEmpresa

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                object[] arrPar = (object[])pDataIN;
                // Fire-and-forget from the caller's view: there is no result, only exceptions on
                // failure.
                com.AsignaEmpresa(arrPar);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        #endregion

        #region Method: EjecutarSQL

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrPar = (object[])pDataIN;
                object[] tmp;
                // pStError is assigned by the service through the out parameter before the
                // response code is returned.
                int response = com.EjecutarSQL(arrPar, out tmp, out pStError);
                pDataOUT = tmp;
                return response;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // A broken channel or timeout triggers a reconnect and one retry, and the input is
                // cast again inside the catch block.
                InicializaServer();
                object[] arrPar = (object[])pDataIN;
                object[] tmp;
                int response = com.EjecutarSQL(arrPar, out tmp, out pStError);
                pDataOUT = tmp;
                return response;

            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] arrPar = (object[])pDataIN;
                object[] tmp;
                int response = com.EjecutarSQL(arrPar, out tmp, out pStError);
                pDataOUT = tmp;
                return response;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        #endregion

        #region Method: procesar

        public int procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] arrPar = (object[])pDataIn;
                object[] tmp;
                // Forwards once and maps every failure to COMException; no reconnect.
                int response = com.procesar(arrPar, out tmp, out pStError);
                pDataOut = tmp;
                return response;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
        #endregion

        #region Method: progreso

        public int progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] arrPar = (object[])pDataIn;
                object[] tmp;
                // Same forwarding as procesar; a broken channel is reported with the inactivity
                // text rather than retried.
                int response = com.progreso(arrPar, out tmp, out pStError);
                pDataOut = tmp;
                return response;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                // A faulted WCF channel throws on Close, so it is aborted instead; a healthy one
                // is closed so its session ends normally.
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #endregion
    }
    #endregion
}
