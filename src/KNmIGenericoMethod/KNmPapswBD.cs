/*
 * Forwards calls from COM clients to a session-based WCF service through the channel held in com.
 * Set_Appserver must run first, because it builds the channel and stores the server and service
 * names; ProgramLogin then stores its login input. Each method converts COM variants (an object
 * holding object[] or DBNull) into arrays, calls the channel, and turns failures into
 * COMException. In AS_ApplyUpdates, AS_GetRecords and EjecutarSQL, a CommunicationException or
 * TimeoutException runs InicializaServer and retries once. AS_DataRequest, AS_GetProviderNames,
 * AS_GetParams and AS_RowRequest do the same only for CommunicationException. InicializaServer
 * rebuilds the channel and replays the stored login before the retry. Dispose closes or aborts the
 * channel.
 */
using System;

using Midas;
using System.Runtime.InteropServices;
using KNmPapswBD.ServiceReference;
using System.ServiceModel;  //.Net

namespace KNmPapswBD
{
    /// <summary>
    /// COM contract for the operations that IAppServer does not cover. The fixed GUID lets
    /// registered clients keep binding to the same interface ID.
    /// </summary>
    [ComVisible(true), GuidAttribute("34936E7A-9D0E-49C2-A57A-1182726F1B11")]
    public interface IKNmPapsw
    {
        void Set_Appserver(string servidor, string servicio);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int AprobacionPagos(object pDataIn, out object pDataOut, out string pStError);
    }

    /// <summary>
    /// AutoDual exposes the class's own members to COM as a dual interface. The ProgId lets
    /// late-bound clients create it by name, so it works alongside the IKNmPapsw and IAppServer
    /// contracts.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), GuidAttribute("3F0977EA-59CA-4D49-93B0-06498E80DF6E"), ProgIdAttribute("KNmPapswBD.KNmPapsw")]
    public class KNmPapsw : IKNmPapsw, IAppServer, IDisposable
    {
        /// <summary>
        /// WCF channel proxy. It is null until Set_Appserver runs, so any call before that fails
        /// with a NullReferenceException, which surfaces through the generic catch as a
        /// COMException.
        /// </summary>
        IKNmPapswWCF com;
        /// <summary>
        /// Message appended to the exception type name when a communication or timeout failure is
        /// not retried. In some methods it is appended with no separator, for example
        /// "System.TimeoutException" directly followed by the text, and in others with two spaces.
        /// </summary>
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Login input kept from the last ProgramLogin call so that InicializaServer can replay it
        /// after the channel is rebuilt.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Output and error text of the replayed login. Only InicializaServer writes them, and
        /// g_Txterror becomes the COMException message when the replay returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Arguments of the last Set_Appserver call, reused by InicializaServer to build an
        /// equivalent channel.
        /// </summary>
        string g_servidor;
        string g_servicio;
        // ************ Métodos de IAppServer ************
        public object AS_ApplyUpdates(System.String ProviderName, System.Object Delta, System.Int32 MaxErrors, out System.Int32 ErrorCount, ref System.Object OwnerData)
        {
            // FaultException derives from CommunicationException, so it must be caught first.
            // Otherwise service faults would fall into the reconnect-and-retry path instead of
            // being reported.
            try
            {
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount,ref OwnerData);
                // A null result is replaced with DBNull.Value, so the COM caller receives a Null
                // variant rather than Empty.
                if (data == null) { return DBNull.Value; }
                else { return data; }                
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);

            }
            catch (CommunicationException)
            {
                // The retry runs inside the catch block, so an exception it throws is not caught
                // by the sibling handlers below and propagates unwrapped.
                InicializaServer();
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data == null) { return DBNull.Value; }
                else { return data; }
                
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount,ref OwnerData);
                if (data == null) { return DBNull.Value; }
                else { return data; }
                
            }
            catch (Exception ce)
            {
                // The full type name is prefixed to the message, so the COM side can tell, for
                // example, an InvalidCastException from a service error.
                throw new COMException(ce.GetType().FullName + ce.Message);
            }
        }

        public object AS_GetRecords(System.String ProviderName, System.Int32 Count, out System.Int32 RecsOut, System.Int32 Options, System.String CommandText, ref System.Object Params, ref System.Object OwnerData)
        {
            // Normalizes COM inputs before the call. A null CommandText becomes "" and a DBNull
            // Params becomes "", so the array step below always yields a non-empty array.
            if (CommandText == null)
            {
                CommandText = "";
            }

            if (Params is DBNull)
            {
                Params = "";
            }

            object[] param;

            // The service contract takes object[], so a scalar is wrapped. For example, Params = 5
            // gives {5}, DBNull gives {""} through the step above, and null gives {null}.
            if (Params is object[] && !(Params is DBNull))
            {
                param = (object[])Params;
            }
            else
            {
                param = new object[1];
                param[0] = Params;
            }
            try
            {
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                // Params is reset to "" after the call, so the caller gets "" back instead of
                // whatever the service put into param.
                Params = "";
                return data;                
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param ,ref OwnerData);
                Params = "";
                return data;                
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param ,ref OwnerData);
                Params = "";
                return data;               
            }
            catch (Exception ce)
            {
                throw new COMException(ce.GetType().FullName + ce.Message);
            }
        }

        public object AS_DataRequest(System.String ProviderName, System.Object Data)
        {
            object[] tmpObj;
            // Anything other than DBNull is cast directly to object[]. This cast runs outside the
            // try block, so a non-array value raises an InvalidCastException that is not wrapped.
            if (!(Data is DBNull))
            {
                tmpObj = (object[])Data;
            }
            else {
                tmpObj = new object[1];
                tmpObj[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, tmpObj);                
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, tmpObj);
            }
            catch (TimeoutException te)
            {
                // Unlike AS_ApplyUpdates and AS_GetRecords, a timeout here is not retried and is
                // reported as an inactivity message.
                throw new COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ce)
            {
                throw new COMException(ce.GetType().FullName + ce.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();                                
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ce)
            {
                throw new COMException(ce.GetType().FullName + ce.Message);
            }
        }

        public object AS_GetParams(System.String ProviderName, ref System.Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName,ref OwnerData);                
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ce)
            {
                throw new COMException(ce.GetType().FullName + ce.Message);
            }
        }

        public object AS_RowRequest(System.String ProviderName, System.Object Row, System.Int32 RequestType, ref System.Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType,ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ce)
            {
                throw new COMException(ce.GetType().FullName + ce.Message);
            }
        }

        public void AS_Execute(System.String ProviderName, System.String CommandText, ref System.Object Params, ref System.Object OwnerData)
        {
            try
            {
                // No reconnect here. A communication failure is reported with its own message, and
                // a timeout with the inactivity text.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ce)
            {
                throw new COMException(ce.GetType().FullName + ce.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast and the call, so it is kept even when the
                // login fails. InicializaServer later replays exactly this value.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException, which the last handler wraps as a
                // COMException.
                object[] param = (object[])p_data_in;

                object[] obj;
                int ret = com.ProgramLogin(param, out obj, out p_txtError);
                p_data_out = obj;

                return ret;
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ce)
            {
                // Communication and timeout failures do not throw here. The method returns 0, sets
                // p_data_out to the boxed integer 0, and sets p_txtError to the exception text.
                // Because InicializaServer treats only a result of 1 as failure, a replayed login
                // that cannot reach the server lets the retry go ahead.
                p_data_out = 0;
                p_txtError = ce.Message;
                return 0;
            }
            catch (TimeoutException te)
            {
                p_data_out =  0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception ce)
            {
                throw new COMException(ce.Message);               
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] param;
            // A DBNull input becomes the one-element array {""}. Any other value must already be
            // an object[], or the cast throws InvalidCastException outside the try block.
            if (pDataIN is DBNull)
            {
                param = new object[1];
                param[0] = "";
            }
            else {
                param = (object[])pDataIN;
            }
            try
            {
                object[] obj;
                int ret = com.Generic(param, out obj);
                pDataOUT = obj;
                return ret;
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ce)
            {
                // Generic never reconnects. Both communication and timeout failures are reported
                // as inactivity, so the client is expected to log in again.
                throw new COMException(ce.GetType().FullName + MensajeInactividad);                
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ce)
            {
                throw new COMException(ce.GetType().FullName + ce.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ce)
            {
                // From here on, the type name and the text are separated by two spaces.
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + ce.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + ce.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try block, so a non-array input is reported through the
                // last handler as a COMException with the InvalidCastException type name.
                object[] param = (object[])pArrPrograma;
                object[] obj;
                com.BuscarPathProgramaArreglo(param, pStParams, pStTipUsua, pStCodUsua, out obj);
                pDataOUT = obj;
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + ce.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] param = (object[])pDataIN;
                return com.GenerarRMT(param);
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + ce.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] param = (object[])pDataIN;
                com.AsignaEmpresa(param);
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + ce.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] param = (object[])pDataIN;
                object[] obj;
                int ret = com.EjecutarSQL(param, out obj, out pStError);
                pDataOUT = obj;
                return ret;
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException)
            {
                // The retry casts pDataIN again because the locals from the try block are out of
                // scope in the handler. The retry follows the same rules as the first attempt.
                InicializaServer();
                object[] param = (object[])pDataIN;
                object[] obj;
                int ret = com.EjecutarSQL(param, out obj, out pStError);
                pDataOUT = obj;
                return ret;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] param = (object[])pDataIN;
                object[] obj;
                int ret = com.EjecutarSQL(param, out obj, out pStError);
                pDataOUT = obj;
                return ret;               
            }
            catch (Exception ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + ce.Message);
            }
        }

        public int AprobacionPagos(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] param = (object[])pDataIn;
                object[] obj;
                int ret = com.AprobacionPagos(param, out obj, out pStError);
                pDataOut = obj;
                return ret;
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + ce.Message);
            }
        }
        #region Auxiliares
        /// <summary>
        /// Rebuilds the channel from the stored server and service, then replays the stored login
        /// on the new session. It must run before any retry, because the service contract is
        /// session-based and the old channel's session is gone.
        /// </summary>
        void InicializaServer(){
            Set_Appserver(g_servidor, g_servicio);
            // A login result of 1 is treated as failure and raised with the service's error text.
            // Any other value, including the 0 returned after a communication failure, lets the
            // caller continue with the retry.
            if(ProgramLogin(g_data_in,out g_data_out,out g_Txterror)==1){
                throw new COMException(g_Txterror);
            }
        }
        #endregion

        #region .Net

        public void Set_Appserver(string servidor, string servicio)
        {
            g_servidor = servidor;
            g_servicio = servicio;
            // Each call replaces com with a fresh channel from the discovery wrapper. The channel
            // already held in com is not closed here.
            com = new KactusDiscovery.ServiceWrapper<KNmPapswBD.ServiceReference.IKNmPapswWCF>(servidor, servicio).Channel;
        }

        void OnChannelFaulted(Object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted, because Close on a faulted WCF channel throws. Any
                // other state is closed normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }

                else { ((IClientChannel)com).Close(); }
            }
        }

        #endregion

    }
}
