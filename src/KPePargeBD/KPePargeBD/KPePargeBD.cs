/*
 * Exposes a remote application server to COM clients by forwarding every IKPeParge and
 * Midas.IAppServer call to a WCF channel held in com, and turning failures into COMException.
 * Set_Appserver must run first, because it builds the channel every other method uses.
 * ProgramLogin stores its input so that InicializaServer can rebuild the channel and log in again.
 * AS_ApplyUpdates, AS_GetRecords and EjecutarSQL reconnect and repeat the call once after a lost
 * connection or a timeout. AS_DataRequest, AS_GetProviderNames, AS_GetParams and AS_RowRequest do
 * so only after a lost connection, and the other methods never retry.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KPePargeBD.ServiceReference;

namespace KPePargeBD
{
    /// <summary>
    /// AutoDual generates a class interface that early- and late-bound COM callers can both use,
    /// and the ProgId is the registry name through which the object is created.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("0A5318D7-5A42-4414-8832-4B75AAAB4B66")]
    [ProgId("KPePargeBD.KPeParge")]
    public class KPeParge : IKPeParge, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// COM activation needs this public parameterless constructor; no channel exists yet, so
        /// Set_Appserver has to be called before any remote method.
        /// </summary>
        public KPeParge()
        {
        }

        /// <summary>
        /// Channel for the current session, replaced on every Set_Appserver call, including the
        /// calls made by InicializaServer.
        /// </summary>
        private IKPePargeWCF com;
        /// <summary>
        /// Input of the most recent ProgramLogin call, replayed by InicializaServer to log in again
        /// on a new channel.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        /// <summary>
        /// Receives the error text of a replayed login; InicializaServer uses it as the exception
        /// message when that login fails.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, kept so a reconnect targets the same
        /// endpoint.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// Appended to the exception type name when a method reports a timeout or lost connection
        /// without retrying; it tells the user the idle time ran out and to log in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Rebuilds the channel from the saved address and repeats the saved login. ProgramLogin
        /// turns transport failures and timeouts into a return of 0, so a reconnect that cannot
        /// reach the server passes this check, and the failure shows up on the retried call
        /// instead.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }


        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,
            ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its clause must stay ahead of
            // it; otherwise server-side errors would trigger a reconnect and a second attempt at
            // the update.
            try
            {
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a database null
                // variant rather than an empty reference.
                if (result == null) return DBNull.Value;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs inside the catch clause, so if it fails again, the later clauses
                // do not catch it and the exception leaves the method without being wrapped in
                // COMException.
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return DBNull.Value;
                return result;
            }
            catch (TimeoutException)
            {
                // TimeoutException is not a CommunicationException, so it needs its own reconnect
                // path with the same single retry.
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return DBNull.Value;
                return result;
            }
            catch (Exception ex)
            {
                // Any other failure becomes a COMException whose text is the exception type name
                // joined directly to its message, with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
            ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A DBNull parameter set becomes an empty string, which the next step wraps, so the
            // service receives a one-element array holding "".
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] o_arreglo;

            // The service expects object[]: an array passes through unchanged, while a single
            // value is wrapped, for example 5 becomes { 5 }.
            if (Params is object[])
                o_arreglo = (object[]) Params;
            else
            {
                o_arreglo = new object[1];
                o_arreglo[0] = Params;
            }
            try
            {
                // o_arreglo is passed by reference, but whatever the service writes back into it
                // is not returned to the caller.
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref o_arreglo,
                    ref OwnerData);
                // Params is reset to an empty string after the call, so on success the caller's
                // parameter variant always comes back as "".
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The same array built before the try is resent once on the new channel.
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref o_arreglo,
                    ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref o_arreglo,
                    ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] o_arreglo;
            // Data must be DBNull or an object[]. This cast runs before the try, so any other
            // value escapes as InvalidCastException instead of COMException; DBNull is sent as {
            // "" }.
            if (!(Data is DBNull))
                o_arreglo = (object[]) Data;
            else
            {
                o_arreglo = new object[1];
                o_arreglo[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, o_arreglo);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only a lost connection is retried here; a timeout goes to the next clause and
                // ends the call with the text in Message.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, o_arreglo);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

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
                // Same single reconnect and retry as AS_DataRequest; a second failure escapes
                // unwrapped.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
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
                return com.AS_GetParams(ProviderName, ref
                    OwnerData);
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
                throw new COMException(ex.GetType().FullName + Message);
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
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref
                    OwnerData);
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
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #region Miembros de IAppServer

        /// <summary>
        /// AS_Execute never reconnects: a lost connection is reported with the exception's own
        /// message, and a timeout with Message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref
                    OwnerData);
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
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion Miembros de IAppServer

        #region Miembros de IKPeParge

        /// <summary>
        /// Builds a new channel for the given server and port through ServiceWrapper, and stores
        /// both values for later reconnects.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            com = new ServiceWrapper<IKPePargeWCF>(servidor, puerto).Channel;
        }

        /// <summary>
        /// The input is saved before the remote call, so InicializaServer can replay it even after
        /// this attempt fails. p_data_in must be an object[]; the cast sits inside the try, so
        /// another type is reported as COMException by the last clause.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] _p_data_out; 
                int ret = com.ProgramLogin((object[]) p_data_in, out _p_data_out, out p_txtError);
                p_data_out = _p_data_out;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Transport failures and timeouts do not throw here: the method returns 0, sets
                // p_data_out to the integer 0 and passes the exception message back as the error
                // text.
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

        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] _pDataIN;
            // DBNull input is sent as { "" }. Anything else must be an object[], and this cast
            // happens outside the try, so another type escapes as InvalidCastException.
            if (pDataIN is DBNull)
            {
                _pDataIN = new object[1];
                _pDataIN[0] = "";
            }
            else
            {
                _pDataIN = (object[]) pDataIN;
            }
            try
            {
                object[] _pDataOUT;
                int ret = com.Generic(_pDataIN, out _pDataOUT);
                pDataOUT = _pDataOUT;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic does not reconnect; both a transport failure and a timeout report the
                // exception type name followed directly by Message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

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
                // From this method on, the messages put two spaces between the type name and the
                // text.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
            string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] _pDataOUT;
                // pArrPrograma is cast inside the try, so a value that is not an object[] is
                // reported as COMException by the general clause.
                com.BuscarPathProgramaArreglo((object[]) pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out _pDataOUT);
                pDataOUT = _pDataOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Like AsignaEmpresa and EjecutarSQL, this casts pDataIN to object[] inside the
                // try, so a wrong type also ends as COMException.
                return com.GenerarRMT((object[]) pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                com.AsignaEmpresa((object[]) pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] _pDataOUT;
                // pStError comes straight from the service, and the returned array is copied into
                // pDataOUT only after the call returns.
                var ret = com.EjecutarSQL((object[]) pDataIN, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // As in AS_ApplyUpdates, both a lost connection and a timeout lead to one
                // reconnect and one retry; a failure in the retry is not wrapped.
                InicializaServer();
                object[] _pDataOUT;
                var ret = com.EjecutarSQL((object[]) pDataIN, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT;
                return ret;            
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] _pDataOUT;
                var ret = com.EjecutarSQL((object[]) pDataIN, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT;
                return ret;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion Miembros de IKPeParge

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region Miembros de IDisposable

        /// <summary>
        /// Close on a faulted channel throws, so a faulted channel is aborted instead and any other
        /// is closed normally. Nothing happens if Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if ((com as IClientChannel).State == CommunicationState.Faulted)
                {
                    (com as ICommunicationObject).Abort();
                }
                else
                {
                    (com as IClientChannel).Close();
                }
            }
        }

        #endregion Miembros de IDisposable
    }
}
