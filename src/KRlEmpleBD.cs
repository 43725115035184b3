/*
 * Lets a COM client drive a remote application server: the class implements the Midas.IAppServer
 * calls plus login, query and utility calls, and forwards each one to a sessionful WCF channel
 * held in `com`. Before forwarding, methods turn COM variants such as DBNull or a lone value into
 * the object[] shapes the contract expects. They turn WCF failures into COMException.
 * Set_Appserver must run first, because it creates the channel and stores host and port.
 * ProgramLogin stores its input, so InicializaServer can rebuild the channel and log in again.
 * Some methods do that after a communication failure or timeout, then retry the call once.
 */
using System;

using System.ServiceModel;


using KRlEmpleBD.ServiceReference;
using System.Runtime.InteropServices;


namespace KRlEmpleBD
{
    /// <summary>
    /// The fixed Guid gives the interface its identity for COM, so changing it breaks clients
    /// registered against the current value.
    /// </summary>
    [Guid("067ED709-CBE8-4EC2-9963-5D4B2FA679FB")]
    [ComVisible(true)]
    public interface IKRlEmple
    {
        /// <summary>
        /// Creates the channel that every other member uses, so it must be called before any of
        /// them.
        /// </summary>
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Returns the service's result code; the reconnect path in InicializaServer treats 1 as a
        /// failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams,  string pStTipUsua, string pStCodUsua,
                  out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int LocalQuery(object pDataIn, out object pDataOut, out string pStError);
    }
    /// <summary>
    /// AutoDual exposes the class's own members to both early- and late-bound COM clients, and the
    /// ProgId is the name those clients create the object by.
    /// </summary>
    [Guid("F2344F6C-C406-48B1-BC92-1A744A4DB65A")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
	    [ProgId("KRlEmpleBD.KRlEmple")]
    public class KRlEmple : IKRlEmple, System.IDisposable, Midas.IAppServer
    {

        /// <summary>
        /// Channel proxy for the WCF contract; it is null until Set_Appserver runs, and is cast to
        /// IClientChannel whenever it has to be aborted or closed.
        /// </summary>
        IKRlEmpleWCF com;
        /// <summary>
        /// g_data_in keeps the last ProgramLogin input so InicializaServer can replay the same
        /// login; g_data_out only receives the output of that replay.
        /// </summary>
        object g_data_in, g_data_out;
        /// <summary>
        /// g_host and g_port keep the Set_Appserver arguments for the same reconnect.
        /// </summary>
        string g_Txterror, g_host, g_port;

        /// <summary>
        /// User-facing text, saying that the inactivity time was exceeded and the user must sign in
        /// again, reported instead of the exception's own text for timeouts and, in some methods,
        /// communication failures.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


        /// <summary>
        /// Applies the client's delta on the server; a null result is turned into DBNull.Value so
        /// the COM caller receives a null variant. A communication failure or timeout leads to one
        /// reconnect and one retry; an exception raised inside that retry is not caught by the
        /// later clauses and leaves the method as it is.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,
            ref object OwnerData)
        {
            try
            {
                object data_out = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data_out == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return data_out;
                }
            }
            catch (FaultException fault)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // before that one, or server faults would trigger a pointless reconnect instead of
                // surfacing as COM errors.
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }

            catch (CommunicationException)
            {
                // The retry sets ErrorCount and OwnerData again, so the caller sees only the
                // second call's values.
                InicializaServer();  //Libera los WebServices en caso de colgarse
                object data_out = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data_out == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return data_out;
                }
            }
            catch (TimeoutException)
            {
                InicializaServer();  //Libera los WebServices en caso de colgarse
                object data_out = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data_out == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return data_out;
                }
            }
            catch (Exception exc)
            {
                // Type name and message are joined with no separator, e.g.
                // "System.InvalidCastException" immediately followed by the cast error text.
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message
                   );
            }
        }
        /// <summary>
        /// Fetches records for a provider after reshaping COM arguments into what the contract
        /// accepts, with one reconnect-and-retry on communication failure or timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,
    string CommandText, ref object Params, ref object OwnerData)
        {
            // The contract receives a string, so a missing command text from COM is passed as
            // empty.
            if (CommandText == null) { CommandText = ""; }
            // A DBNull Params becomes "" and then a one-element array: DBNull gives {""}, an array
            // {1, 2} passes unchanged, and a single value 5 gives {5}.
            if (Params is DBNull) { Params = ""; }
            object[] Params_out;
            if (Params is object[])
            {
                Params_out = (object[])Params;
            }
            else
            {
                Params_out = new object[1];
                Params_out[0] = Params;
            }
            try
            {
                // Params_out goes by ref, but whatever the service writes back into it is not
                // copied to Params.
                object data_out = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,
                    CommandText, ref Params_out, ref OwnerData);

                // The caller always gets Params back as an empty string, whatever was sent.
                Params = "";

                return data_out;
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // The retry reuses the same Params_out and OwnerData that the failed call was
                // given.
                InicializaServer();  //Libera los WebServices en caso de colgarse
                object data_out = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,
                    CommandText, ref Params_out, ref OwnerData);

                Params = "";
                return data_out;

            }
            catch (TimeoutException)
            {
                InicializaServer();  //Libera los WebServices en caso de colgarse
                object data_out = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,
                    CommandText, ref Params_out, ref OwnerData);

                Params = "";
                return data_out;

            }
            catch (Exception exc)
            {
                // Any other failure, including errors raised by the channel itself, reaches COM
                // with its type name prefixed.
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message
                   );
            }
        }

        /// <summary>
        /// Sends a data request for a provider; Data must be DBNull or an object[].
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Data_out;
            // This cast sits outside the try, so a non-array, non-DBNull value throws
            // InvalidCastException without being converted to a COMException.
            if (!(Data is DBNull))
            {
                Data_out = (object[])Data;
            }
            else
            {
                // DBNull is sent as a single empty string, the same shape AS_GetRecords uses.
                Data_out = new object[1];
                Data_out[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, Data_out);
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // Only communication failures reconnect here; a timeout is reported with the
                // inactivity text and no retry.
                InicializaServer();  //Libera los WebServices en caso de colgarse
                return com.AS_DataRequest(ProviderName, Data_out);
            }
            catch (TimeoutException exc)
            {
                // Message is appended directly to the type name, with no separator.
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + Message
                   );
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message
                   );
            }          
        }

        /// <summary>
        /// Lists the server's provider names; it reconnects once on communication failure and
        /// reports timeouts with the inactivity text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();  //Libera los WebServices en caso de colgarse
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + Message
                   );
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message
                   );
            }
        }

        /// <summary>
        /// Fetches a provider's parameters, with the same reconnect-once and timeout handling as
        /// AS_GetProviderNames.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();  //Libera los WebServices en caso de colgarse
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + Message
                   );
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message
                   );
            }
        }
        /// <summary>
        /// Forwards a row request unchanged; the error handling matches AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row,
            int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();  //Libera los WebServices en caso de colgarse
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + Message
                   );
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message
                   );
            }
        }
        /// <summary>
        /// Executes a command on a provider without any reconnect: communication failures become
        /// COM errors carrying their own message, and timeouts carry the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName,
            string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + Message
                   );
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message
                   );
            }
        }

        /// <summary>
        /// Logs in and returns the service's code. Communication failures and timeouts do not throw
        /// here; they return 0 with the error text, and p_data_out set to a boxed 0.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so even a failed login becomes the input
                // that InicializaServer replays.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException here, which the general clause
                // reports with its message only, without the type name.
                object[] data_in = (object[])p_data_in;
                object[] data_out;
                int retorno = com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return retorno;
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException exc)
            {
                // Because this returns 0 rather than 1, a login replayed by InicializaServer
                // against an unreachable server does not throw there; the caller's retry is what
                // fails next.
                p_data_out = 0;
                p_txtError = exc.Message;
                return 0;
            }
            catch (TimeoutException exc)
            {
                p_data_out = 0;
                p_txtError = exc.Message;
                return 0;
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }

        }


        /// <summary>
        /// Runs the service's generic operation; DBNull input is sent as {""}, and any other value
        /// must already be an object[].
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data;

            // This conversion is outside the try, so a wrong argument type escapes as a plain
            // InvalidCastException.
            if (pDataIN is DBNull) { data = new object[1]{""}; } else { data = (object[])pDataIN; }

            try
            {
                object[] arrDatosOut;
                int resultado = com.Generic(data, out arrDatosOut);
                pDataOUT = arrDatosOut;
                return resultado;
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }

            catch (CommunicationException exc)
            {
                // Generic never reconnects: both communication failures and timeouts report the
                // inactivity text.
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + Message
                   );
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + Message
                    );
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message
                   );
            }
         }



        /// <summary>
        /// Returns the server's date and time; error texts here put two spaces between the type
        /// name and the message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message
                   );
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message
                    );
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message
                   );
            }
         }




        /// <summary>
        /// Forwards the program code to the service's ActualizarSalidas operation, with no
        /// reconnect; the error texts are formatted like those of BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message
                   );
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message
                    );
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message
                   );
            }
        }








        /// <summary>
        /// Sends the program array along with the parameter, user-type and user-code strings, and
        /// returns the service's output array to the caller.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams,  string pStTipUsua, string pStCodUsua,
                                      out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument surfaces as a COMException
                // reading "System.InvalidCastException", two spaces, then the cast message.
                object[] data = (object[])pArrPrograma;
                object[] arrDatosOut;
                com.BuscarPathProgramaArreglo(data, pStParams,  pStTipUsua, pStCodUsua, out arrDatosOut);
                pDataOUT = arrDatosOut;
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message
                   );
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message
                    );
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message
                   );
            }

        }
        /// <summary>
        /// Sends the input array to the service's GenerarRMT operation and returns its integer
        /// result, with no reconnect.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] data = (object[])pDataIN;
                return com.GenerarRMT(data);
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message
                   );
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message
                    );
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message
                   );
            }
        }



        /// <summary>
        /// Passes the input array to the service's AsignaEmpresa operation, with no reconnect; a
        /// non-array argument surfaces as a COMException as in GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] data = (object[])pDataIN;
                com.AsignaEmpresa(data);
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message
                   );
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message
                    );
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message
                   );
            }
        }

        /// <summary>
        /// Runs an SQL request and returns the service's code, output array and error text; a
        /// communication failure or timeout leads to one reconnect and one retry.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] data_in;
            object[] data_out;
            int retorno;
            try
            {
                data_in = (object[])pDataIN;
                retorno = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return retorno;
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // If InicializaServer throws, for example on a login result of 1, that
                // COMException leaves this method and no retry happens.
                InicializaServer();  //Libera los WebServices en caso de colgarse
                // Casting again is harmless here, because a failed cast would already have been
                // handled by the general clause rather than by this one.
                data_in = (object[])pDataIN;
                retorno = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return retorno;
            }
            catch (TimeoutException)
            {
                InicializaServer();  //Libera los WebServices en caso de colgarse
                data_in = (object[])pDataIN;
                retorno = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return retorno;
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message
                   );
            }
        }


        /// <summary>
        /// Runs the service's local query without reconnecting; failures are reported the same way
        /// as in BuscarPathProgramaArreglo.
        /// </summary>
        public int LocalQuery(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] data_in = (object[])pDataIn;
                object[] arrDatosOut;
                int resultado = com.LocalQuery(data_in, out arrDatosOut, out pStError);
                pDataOut = arrDatosOut;
                return resultado;
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message
                   );
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + Message
                    );
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message
                   );
            }

        }




        /// <summary>
        /// Rebuilds the channel from the stored host and port, then replays the last login so the
        /// new session is authenticated before the caller retries. It is only called from catch
        /// blocks, so anything it throws ends the calling method.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // Going through the public ProgramLogin rewrites g_data_in with the same value. A
            // result of 1 is treated as a rejected login, and the server's error text becomes the
            // COM error.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }
        /// <summary>
        /// Stores the endpoint arguments for later reconnects, aborts the previous channel so that
        /// its session is released, then replaces it with a new one built from them.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            // Stored before the old channel is torn down, so later reconnects use these latest
            // values.
            g_host = host;
            g_port = port;
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The wrapper's Channel becomes the proxy that every later call and every reconnect go
            // through.
            com = new ValreviaDiscovery.ServiceWrapper<IKRlEmpleWCF>(host, port).Channel;
        }


        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }



        #region IDisposable Members

        /// <summary>
        /// A faulted channel is aborted because calling Close on it throws in WCF. A healthy
        /// channel is closed so its session ends in an orderly way.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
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
}
