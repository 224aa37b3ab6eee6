/*
 * Exposes a COM-visible class that hands every call from a COM client to a WCF service channel
 * held in `com`, and turns each service or transport exception into a COMException.
 * `Set_Appserver` must run before any other call, because it is the only place the channel is
 * created. It also saves its two arguments, and `ProgramLogin` saves its input, so that
 * `InicializaServer` can later rebuild the channel and log in again. When a call fails with a
 * communication error or a timeout, some methods rebuild the channel that way and retry once; the
 * others report the failure straight away. `Dispose` closes the channel, or aborts it if it is
 * faulted.
 */
using System;
using System.Runtime.InteropServices;
using KNmPSFacBD.ServiceReference;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using KactusDiscovery;

namespace KNmPSFacBD
{
    /// <summary>
    /// COM contract for the class below; the Guid fixes the interface identity that COM clients
    /// bind to, so changing it breaks clients that are already registered.
    /// </summary>
    [ComVisible(true)]

    //Guid attribute for COM interop
    [Guid("65FCF023-B763-40D7-860E-07A7C5A20870")]

    public interface IKNmPSFac
    {
        /// <summary>
        /// Must be called first; it builds the channel that every other member uses.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Arguments are typed as Object because COM passes variants; the implementation casts the
        /// input to an object array before calling the service.
        /// </summary>
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }
    /// <summary>
    /// AutoDual gives COM clients a dual class interface that supports both early and late binding,
    /// and the ProgId lets them create the object by name.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]

    [Guid("2A9FA00E-1E8E-450F-9207-A5C634012394")]
    [ProgId("KNmPSFacBD.KNmPSFac")]
    public class KNmPSFac : IKNmPSFac, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// WCF channel for the service contract; it is null until `Set_Appserver` runs, and
        /// `InicializaServer` replaces it on reconnect.
        /// </summary>
        IKNmPSFacWCF com;

        /// <summary>
        /// Fixed text appended to the exception type name when a timeout or communication error is
        /// reported without a retry.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Leaves `com` null; a caller must invoke `Set_Appserver` before any service method.
        /// </summary>
        public KNmPSFac() { }

        /// <summary>
        /// Rebuilds the channel from the stored `g_valueA` and `g_valueB`, then repeats the login
        /// with the last saved `g_data_in`. A return of 1 from `ProgramLogin` raises a COMException
        /// with its error text, and any other return lets the caller retry. `ProgramLogin` reports
        /// communication errors and timeouts as a return of 0 rather than an exception.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }


        /// <summary>
        /// Last login input, saved by `ProgramLogin` so that a reconnect can log in again with the
        /// same data.
        /// </summary>
        object g_data_in = null;
        /// <summary>
        /// Receives the output and error text of the re-login in `InicializaServer`; it is
        /// overwritten on every reconnect.
        /// </summary>
        object g_data_out = null;
        string g_Txterror;
        /// <summary>
        /// Saved by `Set_Appserver` and reused by `InicializaServer` to recreate the channel.
        /// </summary>
        string g_valueA, g_valueB;
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException must be caught before CommunicationException because it derives from
            // it; with the order swapped, a fault returned by the service would trigger a
            // reconnect instead of being reported.
            try
            {
                Object lPara = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // Replaces a null service result with DBNull.Value before handing it to the COM
                // caller.
                if ((lPara == null))
                {
                    return DBNull.Value;
                }
                else
                {
                    return lPara;
                }
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnect and retry once; if the retry throws, the sibling catch blocks do not
                // handle it, so that exception leaves the method without COM wrapping.
                InicializaServer();
                Object lPara = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if ((lPara == null))
                {
                    return DBNull.Value;
                }
                else
                {
                    return lPara;
                }
            }
            catch (System.TimeoutException)
            {
                // A timeout gets the same single reconnect and retry as a communication error.
                InicializaServer();
                Object lPara = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if ((lPara == null))
                {
                    return DBNull.Value;
                }
                else
                {
                    return lPara;
                }
            }
            catch (Exception exc)
            {
                // For unexpected errors, the exception type's full name is prefixed to its message
                // so the COM caller can tell what kind of failure occurred.
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM variants into the object array the service expects, then calls the
        /// service, with one reconnect and retry on communication errors or timeouts.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if ((CommandText == null))
            {
                CommandText = "";
            }
            // A DBNull `Params` first becomes an empty string, so it is wrapped below as a
            // one-element array.
            if ((Params is DBNull))
            {
                Params = "";
            }

            Object[] informacionParametros;
            // An object array is passed through unchanged, and any other value is wrapped: DBNull
            // gives [""], and a single value 5 gives [5].
            if ((Params is Object[]) && (!(Params is System.DBNull)))
            {
                informacionParametros = ((Object[])(Params));
            }
            else
            {
                informacionParametros = new Object[1];
                informacionParametros[0] = Params;
            }
            try
            {
                // The array is passed by ref, so the retry reuses the same `informacionParametros`
                // instance.
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref informacionParametros, ref OwnerData);
                // Whatever the service returns in the parameter array, the caller's `Params`
                // always comes back as an empty string.
                Params = "";
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref informacionParametros, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref informacionParametros, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Unlike the record methods, this one retries only on communication errors; a timeout is
        /// reported immediately using the fixed `Message` text.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] informacion;
            // The cast sits outside the try, so a `Data` that is neither DBNull nor an object
            // array fails here without being wrapped in a COMException. DBNull becomes [""].
            if (!(Data is System.DBNull))
                informacion = (Object[])Data;
            else
            {
                informacion = new Object[1];
                informacion[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, informacion);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, informacion);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Takes no arguments; on a communication error it reconnects and retries once, and on a
        /// timeout it reports the fixed text.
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
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// `OwnerData` is passed through by ref, so the service's value reaches the COM caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Same error handling as `AS_GetParams`: one retry on communication errors, no retry on
        /// timeouts.
        /// </summary>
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
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Never reconnects: communication errors become a COMException carrying only their own
        /// message.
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
            catch (System.ServiceModel.CommunicationException X)
            {
                throw new COMException(X.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Saves the input for later re-logins, casts it to an object array and forwards it to the
        /// service.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Assigned before the cast, so a non-array input is still stored even though the
                // cast below then fails.
                g_data_in = p_data_in;
                object[] idatos = ((Object[])p_data_in);
                object[] odatos;
                int resultado = com.ProgramLogin(idatos, out odatos, out p_txtError);
                p_data_out = odatos;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Transport failures are returned as code 0 with the exception text in
                // `p_txtError`, and `p_data_out` is a boxed 0 rather than an array;
                // `InicializaServer` does not treat 0 as a failed login.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }            
            catch (Exception exc)
            {
                throw new COMException(exc.Message);
            }
        }

        /// <summary>
        /// Forwards a generic request without any retry; DBNull input is sent as [""].
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] informacion_entrada = new Object[1];
            if ((pDataIN is System.DBNull))
            {
                informacion_entrada[0] = "";
            }
            else
            {
                // This cast happens before the try, so an input that is not an object array fails
                // without COM wrapping.
                informacion_entrada = ((Object[])(pDataIN));
            }

            try
            {
                Object[] lista;
                int resultado = com.Generic(informacion_entrada, out lista);
                pDataOUT = lista;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException x)
            {
                // Communication errors and timeouts are both reported as the exception type name
                // followed by the fixed `Message` text.
                throw new COMException(x.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's date and time. No reconnect is attempted, and the reported
        /// messages separate the type name from the text with two spaces.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException x)
            {
                throw new COMException(x.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {

                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Forwards the code with no retry; error reporting follows the same pattern as
        /// `BuscarFechaServidor`.
        /// </summary>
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
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {

                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// The program argument must be an object array; the cast sits inside the try, so a wrong
        /// type is reported as a COMException that names InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {

                Object[] arrp = ((Object[])(pArrPrograma));
                Object[] lista;
                com.BuscarPathProgramaArreglo(arrp, pStParams, pStTipUsua, pStCodUsua, out lista);
                pDataOUT = lista;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged; the input must be an object array.
        /// </summary>
        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                Object[] informacion_entrada = ((Object[])(pDataIN));
                int resultado = com.GenerarRMT(informacion_entrada);
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {

                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Forwards an object array input with no retry; any failure becomes a COMException.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                Object[] informacion_entrada = ((Object[])(pDataIN));

                com.AsignaEmpresa(informacion_entrada);

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {

                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Replaces the channel without closing the previous one; `InicializaServer` relies on this
        /// to reconnect with the same stored values.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            com = new ServiceWrapper<IKNmPSFacWCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Among the methods that return data, this one retries, once, on both communication errors
        /// and timeouts.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                Object[] informacion_entrada = (Object[])pDataIN;
                Object[] lista;
                int resultado = com.EjecutarSQL(informacion_entrada, out lista, out pStError);
                pDataOUT = lista;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The input is cast again inside the handler because the variables declared in the
                // try are out of scope here.
                Object[] informacion_entrada = (Object[])pDataIN;
                Object[] lista;
                int resultado = com.EjecutarSQL(informacion_entrada, out lista, out pStError);
                pDataOUT = lista;
                return resultado;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                Object[] informacion_entrada = (Object[])pDataIN;
                Object[] lista;
                int resultado = com.EjecutarSQL(informacion_entrada, out lista, out pStError);
                pDataOUT = lista;
                return resultado;
            }
            catch (Exception exc)
            {

                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }

        }



        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted WCF channel cannot be closed, since Close throws on it, so it is aborted
        /// instead. Any other state is closed gracefully.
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
    }
}
